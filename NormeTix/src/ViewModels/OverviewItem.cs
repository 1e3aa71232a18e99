/*
 * Holds one label and its value as two settable strings.
 */
namespace NormeTix.ViewModels
{
    public class OverviewItem
    {
        public string Label { get; set; }

        public string Value { get; set; }
    }
}
