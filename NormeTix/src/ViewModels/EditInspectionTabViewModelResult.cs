using NormeTix.Models.Composite;
using System.Collections.Generic;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Provides the result of editing an inspection via a class for pass back to the calling viewmodel
    /// </summary>
    public class EditInspectionTabViewModelResult
    {
        /// <summary>
        /// Both flags default to false. Nothing in this class stops Changed and Cancelled from
        /// being true together.
        /// </summary>
        public bool Changed { get; set; }

        public bool Cancelled { get; set; }

        public int? ContractID { get; set; }

        public bool LocationChanged { get; set; }

        public int? InspectionID { get; set; }

        public string InspectionUniqueID { get; set; }

        public Models.Inspection TemporaryInspection { get; set; }
        public Models.InspectionGroup TemporaryInspectionGroup { get; set; }
        public InspectionListItem TemporaryInspectionListItem { get; set; }

        /// <summary>
        /// This is the same list instance the receiver assigns. Later changes to it are visible to
        /// both screens.
        /// </summary>
        public List<TaskGroupViewModel> TemporaryInspectionTaskGroups { get; set; }
    }
}
