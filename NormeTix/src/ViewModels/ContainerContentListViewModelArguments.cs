using NormeTix.Models;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// The custom module whose contents are listed, and an item waiting to be linked to it once
    /// the module is saved.
    /// </summary>
    public class ContainerContentListViewModelArguments
    {
        public int ContainerInspectionID { get; set; }
        public InspectionType ContainerInspectionType { get; set; }
        public int? TemporaryContainerItemType { get; set; }
        public int? TemporaryContainerItemSourceTableID { get; set; }
        public string TemporaryContainerItemSourceTableUniqueID { get; set; }
        public string TemporaryContainerItemSourceTableName { get; set; }
    }
}
