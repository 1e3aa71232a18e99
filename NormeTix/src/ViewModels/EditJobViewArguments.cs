/*
 * Carries the input that opens EditJobViewModel, which declares it as its MvvmCross navigation
 * parameter type. It is a plain bag of settable properties with no logic or validation. Several
 * references come as a nullable integer ID paired with a string unique ID. Unset properties stay
 * null or false.
 */
using System.Collections.Generic;
using NormeTix.Models.Composite;

namespace NormeTix.ViewModels
{
    public class EditJobViewArguments
    {
        public int? JobID { get; set; }

        public string JobUniqueID { get; set; }

        /// <summary>
        /// This and AllowRebuildPrompt start true, unlike the other bools here, so callers must set
        /// false explicitly to opt out.
        /// </summary>
        public bool AllowHazard { get; set; } = true;

        public bool AllowRebuildPrompt { get; set; } = true;

        public List<int> AssetTypeIDs { get; set; }

        public int? JobIDLinkedJob { get; set; }

        public string JobUniqueIDLinkedJob { get; set; }

        public string CopyFromJobUniqueID { get; set; }

        public string AddToInspectionUniqueID { get; set; }

        public int? AddToInspectionID { get; set; }

        public bool? CopyInspectionCarriageway { get; set; }

        public string AddToInspectionActionUniqueID { get; set; }

        public int? AddToInspectionActionID { get; set; }

        public List<int> InspectionContractRoadIds { get; set; }

        public string AssetUniqueID { get; set; }

        public int? AssetID { get; set; }

        public List<int> InspectionRouteAssetIds { get; set; }

        public bool FromAlert { get; set; }

        public List<string> CreatedSurveillanceUniqueIDs { get; set; }

        public bool CreatingLinkedJob { get; set; }

        public bool MakingSafe { get; set; }

        public List<AssetTypeGroupedByName> AssetTypes { get; set; }

        public bool SetLinkedIDWithoutCopy { get; set; }

        public int? ContractID { get; set; }

        public int? ContainerInspectionID { get; set; }
    }
}
