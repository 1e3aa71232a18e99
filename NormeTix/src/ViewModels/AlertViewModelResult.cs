/*
 * Holds a single settable Changed flag, which defaults to false.
 */
namespace NormeTix.ViewModels
{
    public class AlertViewModelResult
    {
        public bool Changed
        {
            get;
            set;
        }
    }
}
