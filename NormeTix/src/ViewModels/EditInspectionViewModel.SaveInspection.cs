/*
 * Saves an inspection being edited and returns a key from the repository. The inspection group is
 * stored first if it has never been saved, and its id and unique id are then copied onto the
 * inspection. If the inspection can be written, it is stamped with the current user and time and
 * linked to the job, parent and group, and its start and end points and chainages are resolved. It
 * is then stored, and a custom module parent link is added once when the view model carries a
 * source table. If the inspection cannot be written, only the group's key is returned, which is
 * null when the group was already saved.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using NormeTix.Models;
using NormeTix.Data.DataServices;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Models.Composite;
using NormeTix.Data.DataServices.Roads;
using NormeTix.Data.DataServices.Points;
using NormeTix.Extensions;
using Statements;
using System.Linq.Expressions;
using MvvmCross.Commands;
using static NormeTix.Constants;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.Users;
using NormeTix.Services;
using NormeTix.Extras;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionViewModel : MvxViewModel<EditInspectionViewModelArguments>, IInspectionTasksHandler, ITasksHandler, IEditQuickInspectionViewModelParent
    {
        
        private async Task<int?> SaveInspection(Inspection inspection)
        {
            try
            {
                // Stays null unless the group is inserted here. It is the return value on the
                // read-only path.
                int? key = null;
                // A null Modified marks a group that has never been stored. Saving it first gives
                // the inspection a group id and unique id to copy below.
                if (_inspectionGroup.Modified == null)
                {
                    key = await _inspectionGroupRepository.InsertOrUpdateAsync(_inspectionGroup);
                }

                // New inspections (Modified null) are always written. Ones saved before are
                // written only when CanEditInspection allows it.
                if (inspection.Modified == null || CanEditInspection)
                {
                    // The current user's record supplies the inspector first and last names
                    // stamped below.
                    SystemUser systemUser1 = await _systemUserRepository.FindAsync(App.UserID);

                    Job job = null;
                    if (!string.IsNullOrWhiteSpace(JobUniqueId))
                    {
                        // The job is looked up by unique id so that its local _id can be stored.
                        // If no job is found, the view model's JobID and JobUniqueId are used
                        // instead.
                        job = await _jobRepository.FindAsync(j => j.UniqueID == JobUniqueId);
                    }


                    Inspection existingInspection = null;
                    if (!string.IsNullOrWhiteSpace(SurveillanceParentInspectionUniqueID))
                    {
                        // The surveillance parent is resolved the same way. Its _id and UniqueID
                        // take priority over the view model's values.
                        existingInspection = await _inspectionService.Repository.FindAsync(j => j.UniqueID == SurveillanceParentInspectionUniqueID);
                    }

                    try
                    {
                        // Writes a diagnostic log for this specific combination of contract and
                        // ids. The empty catch keeps a logging failure from stopping the save.
                        if (inspection.ContractID == 90 && _inspectionGroup._id < 0 && inspection._id > 0)
                        {
                            await _logService.AddServerAndLocalLog(LogLevel.Critical, "DEBUG", $"Inspection {inspection._id} is having its InspectionGroupID set to {_inspectionGroup._id} in SaveInspection", _fullSyncService.LastUsedHost, false);
                        }
                    }
                    catch { }

                    // Both timestamps and the modifying user are set on every save.
                    inspection.ActualModified = TimeUtility.UnixTime;
                    inspection.Modified = TimeUtility.UnixTime;
                    inspection.ModifiedUserID = App.UserID;
                    inspection.InspectedByFirstName = systemUser1.Firstname;
                    inspection.InspectedByLastName = systemUser1.Lastname;


                    inspection.InspectionGroupID = _inspectionGroup._id;
                    inspection.InspectionGroupUniqueID = _inspectionGroup.UniqueID;

                    // The contract is taken from the view model's Inspection property, not from
                    // the inspection passed in.
                    inspection.ContractID = Inspection.ContractID;
                    inspection.JobID = job?._id ?? this.JobID;
                    inspection.JobUniqueID = job?.UniqueID ?? this.JobUniqueId;
                    inspection.CapitalWorkID = this.CapitalWorkID;
                    inspection.SurveillanceParentInspectionID = existingInspection?._id ?? SurveillanceParentInspectionID;
                    inspection.SurveillanceParentInspectionUniqueID = existingInspection?.UniqueID ?? this.SurveillanceParentInspectionUniqueID;

                    // A unique id is created only once, so later saves keep the same id.
                    if (inspection.UniqueID == null)
                        inspection.UniqueID = Guid.NewGuid().ToString();

                    Inspection otherDirectionInspection = null;
                    // Checks whether the view model's own Inspection is this inspection's
                    // other-direction counterpart. The match is by unique id, or by _id when that
                    // is non-zero.
                    if ((Inspection.UniqueID != null && Inspection.UniqueID == inspection.OtherDirectionInspectionUniqueID) ||
                        (Inspection._id != 0 && Inspection._id == inspection.OtherDirectionInspectionID))
                    {
                        otherDirectionInspection = Inspection;
                    }

                    // A matching child inspection replaces that result, and the first match ends
                    // the search.
                    foreach (Inspection ci in this.ChildInspections)
                    {
                        if ((inspection.OtherDirectionInspectionUniqueID != null && ci.UniqueID == inspection.OtherDirectionInspectionUniqueID) ||
                            (ci._id != 0 && ci._id == inspection.OtherDirectionInspectionID))
                        {
                            otherDirectionInspection = ci;
                            break;
                        }
                    }

                    // An empty council range list is passed on as null.
                    List<ChainageRange> applicableChainageRanges = (this.ApplicableCouncilChainageRanges.IsNullOrEmpty()) ? null : this.ApplicableCouncilChainageRanges;
                    // Start and end points are derived from chainages only when the whole road is
                    // selected and the road, direction and both chainages are all known.
                    if (this.EntireRoad && 
                        this._selectedAsset?.RoadID != null &&
                        this.Direction != null &&
                        this.InspectionStartChainage != null &&
                        this.InspectionEndChainage != null)
                    {
                        inspection.ChainageFrom = this.InspectionStartChainage;
                        Point startPoint = await this._pointService.GetStartPoint(this._selectedAsset.RoadID.Value, this.Direction.Value, this.InspectionStartChainage.Value, this.InspectionEndChainage.Value, applicableChainageRanges, this.ApplicableContractChainageRanges, this.ContractID);
                        inspection.StartPointID = startPoint?._id;
                        inspection.StartPointUniqueID = startPoint?.UniqueID;
                        // The end chainage and end point are set only when the end location is
                        // shown.
                        if (this.ShowEndLocation)
                        {
                            inspection.ChainageTo = this.InspectionEndChainage;
                            Point endPoint = await this._pointService.GetEndPoint(this._selectedAsset.RoadID.Value, this.Direction.Value, this.InspectionStartChainage.Value, this.InspectionEndChainage.Value, applicableChainageRanges, this.ApplicableContractChainageRanges, this.ContractID);
                            inspection.EndPointID = endPoint?._id;
                            inspection.EndPointUniqueID = endPoint?.UniqueID;
                        }
                    }
                    // When a counterpart exists, its points and chainages overwrite the ones set
                    // above. The lower chainage becomes the start. For example, if the start is at
                    // chainage 500 and the end at 200, ChainageFrom becomes 200 and the start
                    // point comes from the end point. If either chainage is null, the comparison
                    // is false, so the End values fill the From side.
                    if (otherDirectionInspection != null && this._selectedAsset != null &&
                        this.Inspection.Carriageway != null)
                    {
                        PointsAndChainage pointsAndChainage = await this._inspectionService.GetPointsAndTdisForOtherDirection(otherDirectionInspection, applicableChainageRanges, this.ApplicableContractChainageRanges, this.AllowedCouncilIds, new List<int>() { this.Inspection.ContractID.Value });
                        inspection.ChainageFrom = ((pointsAndChainage?.StartPointAndChainage?.Chainage < pointsAndChainage?.EndPointAndChainage?.Chainage) ? pointsAndChainage?.StartPointAndChainage?.Chainage : pointsAndChainage?.EndPointAndChainage?.Chainage);
                        inspection.StartPointID = ((pointsAndChainage?.StartPointAndChainage?.Chainage < pointsAndChainage?.EndPointAndChainage?.Chainage) ? pointsAndChainage?.StartPointAndChainage?.Point?._id : pointsAndChainage?.EndPointAndChainage?.Point?._id);
                        inspection.StartPointUniqueID = ((pointsAndChainage?.StartPointAndChainage?.Chainage < pointsAndChainage?.EndPointAndChainage?.Chainage) ? pointsAndChainage?.StartPointAndChainage?.Point?.UniqueID : pointsAndChainage?.EndPointAndChainage?.Point?.UniqueID);

                        if (this.ShowEndLocation)
                        {
                            inspection.ChainageTo = ((pointsAndChainage?.StartPointAndChainage?.Chainage < pointsAndChainage?.EndPointAndChainage?.Chainage) ? pointsAndChainage?.EndPointAndChainage?.Chainage : pointsAndChainage?.StartPointAndChainage?.Chainage);
                            inspection.EndPointID = ((pointsAndChainage?.StartPointAndChainage?.Chainage < pointsAndChainage?.EndPointAndChainage?.Chainage) ? pointsAndChainage?.EndPointAndChainage?.Point?._id : pointsAndChainage?.StartPointAndChainage?.Point?._id);
                            inspection.EndPointUniqueID = ((pointsAndChainage?.StartPointAndChainage?.Chainage < pointsAndChainage?.EndPointAndChainage?.Chainage) ? pointsAndChainage?.EndPointAndChainage?.Point?.UniqueID : pointsAndChainage?.StartPointAndChainage?.Point?.UniqueID);
                        }
                    }

                    // A link that has a unique id but no numeric id is given the counterpart's
                    // local _id, when that record is found.
                    if (inspection.OtherDirectionInspectionID == 0 &&
                        !string.IsNullOrWhiteSpace(inspection.OtherDirectionInspectionUniqueID))
                    {
                        Inspection ourOtherDirection = await _inspectionService.Repository.FindAsync(i => i.UniqueID == inspection.OtherDirectionInspectionUniqueID);
                        if (ourOtherDirection != null)
                            inspection.OtherDirectionInspectionID = ourOtherDirection._id;
                    }

                    // The value returned here is what this method returns on the write path.
                    int result = await _inspectionService.Repository.InsertOrUpdateAsync(inspection);


                    // The link is made only when a source table name and a non-zero source table
                    // id are set.
                    if (!string.IsNullOrWhiteSpace(this.ParentSourceTableName) &&            
                        this.ParentSourceTableID != null &&
                        this.ParentSourceTableID != 0)
                    {
                        // Looks for an existing link by unique id or by _id, so that saving again
                        // does not create a duplicate.
                        var existingModuleParent = await _customModuleParentRepository.FindAsync(cmp => (inspection.UniqueID != null && cmp.InspectionUniqueID == inspection.UniqueID) || cmp.InspectionID == inspection._id);
                        if (existingModuleParent == null)
                        {
                            CustomModuleParent customModuleParent = new CustomModuleParent
                            {
                                InspectionID = inspection._id,
                                InspectionUniqueID = inspection.UniqueID,
                                SourceTableName = this.ParentSourceTableName,
                                SourceTableID = this.ParentSourceTableID.Value,
                                SourceTableUniqueID = this.ParentSourceTableUniqueID,
                                Modified = TimeUtility.UnixTime,
                                ModifiedUserID = App.UserID,
                                UniqueID = Guid.NewGuid().ToString(),
                            };

                            await _customModuleParentRepository.InsertOrUpdateAsync(customModuleParent);
                        }
                    }

                    return result;
                }
                else
                    return key;
            }
            catch (Exception ex)
            {
                // Errors go back to the caller. The only failure handled in this method is in the
                // logging step.
                throw ex;
            }
        }
    }
}
