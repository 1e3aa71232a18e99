using System.Collections.Generic;
using NormeTix.Models;
using NormeTix.Models.Composite;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Arguments for editing one inspection. They extend the shared edit arguments with group, type
    /// and copy-source data.
    /// </summary>
    public class EditSingleInspectionViewModelArguments : EditInspectionViewModelArguments
    {
        #region Public Properties

        public bool InspectionTrackingEnabled { get; set; }

        public List<Inspection> NonPrimaryInspectionsInGroup { get; set; }

        public List<int> OtherInspectionTypeIds { get; set; }

        public List<InspectionWithRouteRoad> OtherPrimaryInspectionsInGroup { get; set; }

        /// <remarks>
        /// Used when the inspector selects an inspection type during the
        /// inspection process (in the field) and fields are prefilled
        /// based on the copy structure.
        /// </remarks>
        public int? CopyTaskValuesFromInspectionId { get; set; }

        ///<remarks>
        /// Used when the inspector selects an inspection type during the
        /// inspection process (in the field) and fields are prefilled
        /// based on the copy structure.
        /// </remarks>
        public string CopyTaskValuesFromInspectionUniqueId { get; set; }

        public List<InspectionRouteRoadInspectionType> AllInspectionRouteRoadInspectionTypesForRoute { get; set; }

        #endregion Public Properties
    }

    /// <summary>
    /// Each flag is a separate bool with no default beyond false, so nothing here stops Pausing and
    /// Completing from both being set.
    /// </summary>
    public class EditSingleInspectionViewModelResult
    {
        #region Public Properties

        public bool Changed { get; set; }

        public bool JumpToMap { get; set; }

        /// <summary>
        /// Same type as the argument list of this name, so the group's non-primary inspections can
        /// be handed back after editing.
        /// </summary>
        public List<Inspection> NonPrimaryInspectionsInGroup { get; set; }

        public bool Pausing { get; set; }

        public bool Completing { get; set; }

        public bool JobsUpdated { get; set; }

        #endregion Public Properties
    }
}
