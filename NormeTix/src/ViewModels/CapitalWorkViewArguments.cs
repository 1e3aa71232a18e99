/*
 * Navigation argument, with an optional ID and work item, and result, reporting whether anything
 * changed, for a capital work view.
 */
using NormeTix.Models.Composite;

namespace NormeTix.ViewModels
{
    public class CapitalWorkViewArguments
    {
        public int? CapitalWorkID { get; set; }
        public CapitalWorkWithWkb CapitalWork { get; set; }
    }
    public class CapitalWorkViewResult
    {
        public bool Changed { get; set; }
    }
}
