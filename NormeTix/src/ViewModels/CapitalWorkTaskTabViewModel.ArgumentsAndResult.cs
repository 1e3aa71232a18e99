/*
 * Holds what the capital work task tabs open with, a task ID that may be null plus the work and
 * its type, and result flags for any change and for a status change.
 */
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Plugin.Media.Abstractions;

namespace NormeTix.ViewModels
{
    public class CapitalWorkTaskTabViewModelArguments
    {
        public int? CapitalWorkTaskID { get; set; }
        public CapitalWorkWithWkb CapitalWork { get; set; }
        public CapitalWorkType CapitalWorkType { get; set; }
    }

    public class CapitalWorkTaskTabViewModelResult
    {
        public bool Changed { get; set; }
        public bool StatusChanged { get; set; }
    }
}
