/*
 * Input to and output from the add-container-item screen: where it starts from (a container
 * inspection or a child item), and what the user chose to link.
 */
using System.Collections.Generic;
using NormeTix.Models;

namespace NormeTix.ViewModels
{
    public class AddContainerItemViewModelArguments
    {
        public InspectionType ContainerInspectionType { get; set; }
        public int? ContainerInspectionID { get; set; }
        public string ContainerInspectionUniqueID { get; set; }
        public int RegionID { get; set; }
        public int ContractID { get; set; }
        /// <summary>
        /// A ChildItemType of zero or below is a ContainerItemType value. Above zero it is an
        /// inspection type ID.
        /// </summary>
        public int? ChildItemType { get; set; }
        public int? ChildID { get; set; }
        public string ChildUniqueID { get; set; }
    }

    public class AddContainerItemViewModelResult
    {
        public int? ContainerItemTypeID { get; set; }
        /// <summary>
        /// ItemsToAdd is filled when adding to a container and ContainersToAddTo when adding a
        /// child into containers. The close command leaves every member unset.
        /// </summary>
        public List<IContainerContentViewModel> ItemsToAdd { get; set; }
        public bool RefreshList { get; set; }
        public List<InspectionListItemViewModel> ContainersToAddTo { get; set; }
    }
}
