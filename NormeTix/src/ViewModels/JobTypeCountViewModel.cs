/*
 * Bindable MvvmCross model for one job-type entry: a name, IDs, activity type, colour, sort order,
 * and assigned, flagged and total counts kept as strings. The count and Name setters raise
 * property-change notifications through SetProperty; the other properties are plain
 * auto-properties.
 */
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using static NormeTix.DatabaseValue;

namespace NormeTix.ViewModels
{
    [SuppressMessage("ReSharper", "PropertyCanBeMadeInitOnly.Global")]
    public class JobTypeCountViewModel : MvxViewModel
    {
        private string _assignedCount;
        private string _flaggedCount;
        private string _totalCount;

        private string _name;

        public int JobTypeID { get; set; }
        public List<int> FilteringJobTypeIDs { get; set; }
        public ActivityType ActivityType { get; set; }

        public string IconColour { get; set; }
        public int SortOrder { get; set; }

        /// <summary>
        /// Shows "-" until a count is set. Setting null goes back to showing "-". The same rule
        /// applies to FlaggedCount and TotalCount.
        /// </summary>
        public string AssignedCount
        {
            get => _assignedCount ?? "-";
            set => SetProperty(ref _assignedCount, value);
        }
        public string FlaggedCount
        {
            get => _flaggedCount ?? "-";
            set => SetProperty(ref _flaggedCount, value);
        }
        public string TotalCount
        {
            get => _totalCount ?? "-";
            set => SetProperty(ref _totalCount, value);
        }
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
    }
}
