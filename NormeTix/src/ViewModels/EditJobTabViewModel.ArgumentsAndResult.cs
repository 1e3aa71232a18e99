/*
 * Holds data passed around job editing: event args for adding an inspection job, which bring back
 * an asset type group or a cancel flag, the arguments that open the job editor, and the result it
 * hands back.
 */
using System.Collections.Generic;
using Acr.UserDialogs;
using NormeTix.Data;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.Location;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.Users;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using ProjNet.CoordinateSystems.Transformations;
using NetTopologySuite.Geometries;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Location;
using MvvmCross.ViewModels;
using Pluralize.NET;

namespace NormeTix.ViewModels
{
    public class AddInspectionJobEventArgs
    {
        public AssetTypeGroupedByName ReturnAssetTypeGroup { get; set; }
        public bool Cancelled { get; set; }
    }

    public class EditJobTabViewModelArguments
    {
        /// <summary>
        /// The job, a linked job, the inspection, its action and the asset can each be given as a
        /// nullable numeric ID, a string unique ID, or both side by side.
        /// </summary>
        public int? JobID { get; set; }
        public string JobUniqueID { get; set; }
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
        /// <summary>
        /// These three flags start true; every other flag starts false and every other member null,
        /// so a caller sets only what applies.
        /// </summary>
        public bool AllowHazard { get; set; } = true;
        public bool AllowRebuildPrompt { get; set; } = true;
        public bool AllowSubRegisterToTriggerUpload { get; set; } = true;
        public List<string> CreatedSurveillanceUniqueIDs { get; set; }
        public bool MakingSafe { get; set; }
        public bool CreatingLinkedJob { get; set; }
        public int? ContractID { get; set; }
        public int? ContainerInspectionID { get; set; }
        /// <summary>
        /// A list of grouped asset types, alongside the plain asset type IDs above.
        /// </summary>
        public List<AssetTypeGroupedByName> AssetTypes { get; set; }
        public bool SetLinkedIDWithoutCopy { get; set; }
    }

    public class EditJobTabViewModelResult
    {
        /// <summary>
        /// The result names the job by numeric ID and by unique ID, and lists other changed jobs
        /// the same two ways.
        /// </summary>
        public int? JobID { get; set; }
        public string JobUniqueID { get; set; }
        public bool Changed { get; set; }
        public bool CreateLinkedJob { get; set; }
        public bool LinkedJobCreated { get; set; }
        public string OpenJobUniqueID { get; set; }
        public bool MadeSafe { get; set; }
        public int? AssetTypeID { get; set; }
        public int? ContractID { get; set; }
        public List<int> OtherModifiedJobIds { get; set; }
        public List<string> OtherModifiedJobUniqueIds { get; set; }
    }
}
