/*
 * Result from the inspection group editor; Changed defaults to false.
 */
namespace NormeTix.ViewModels
{
    public class EditInspectionGroupViewResult
    {
        public bool Changed { get; set; }
    }
}
