/*
 * Lets the user pick an asset by scanning a barcode within the selected contract, copies action
 * values from an earlier inspection into the current task groups, starts or resumes the
 * inspection, and warns about planned or inactive assets and their alert notes. The methods share
 * view-model state such as SelectedContract, TaskGroups, SelectedAsset and Inspection, along with
 * the injected services. StartInspection captures the current status before any reload, so
 * ChangeStatus receives the status from before the start.
 */
using Acr.UserDialogs;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
    public partial class EditInspectionViewModel : MvxViewModel<EditInspectionViewModelArguments>, IInspectionTasksHandler, ITasksHandler, IEditQuickInspectionViewModelParent
    {
        public async Task AskForNewAssetWhenAssetSelectedIsNull()
        {
            var barcode = await _barcodeScannerService.ScanBarcode().ConfigureAwait(false);

            // A blank scan or a contract without an id ends the method silently, with no message
            // to the user.
            if (!string.IsNullOrWhiteSpace(barcode) && SelectedContract?._id is not null)
            {
                var foundAssets = await _assetWithContractRoadService.WithBarcode(barcode, SelectedContract._id).ConfigureAwait(false);

                if (!foundAssets.IsNullOrEmpty())
                {
                    // A single match is selected and awaited directly; two or more matches go to
                    // an action sheet instead.
                    if (foundAssets.Count == 1)
                    {
                        await AssetSelected(foundAssets[0]).ConfigureAwait(false);
                    }
                    else
                    {
                        var options = new List<Acr.UserDialogs.ActionSheetOption>();

                        foreach (var foundAsset in foundAssets)
                        {
                            options.Add(new ActionSheetOption(foundAsset.ToString(), null)
                            {
                                Action = () =>
                                {
                                    AssetSelected(foundAsset);
                                }
                            });
                        }

                        // The sheet is shown without waiting for a choice, so this method returns
                        // before the user picks; the chosen asset is selected from that option's
                        // Action callback.
                        _userDialogService.ActionSheet(new ActionSheetConfig
                        {
                            Title = "Found multiple assets for that barcode.  Pick one:",
                            Options = options
                        });
                    }
                }
            }
        }

        public async Task NewInspection(Inspection inspectionToCopy = null)
        {
            // Values are copied only when a source inspection with an id is given and _hasActions
            // is false.
            if (inspectionToCopy?._id is not null && !_hasActions)
            {
                var actions = await _inspectionActionRepository.WhereAsync(ia => ia.InspectionID == inspectionToCopy._id).ConfigureAwait(false);
                var actionIds = actions.Select(a => a._id);
                var actionUniqueIds = actions.Select(a => a.UniqueID);
                // Because && binds tighter than ||, an active item matches either by a non-null
                // action unique ID or by numeric action ID, so items linked by either key are
                // included.
                var refItems = await _inspectionActionReferenceItemRepository.WhereAsync(iari => iari.Status == (int)DatabaseValue.Status.Active &&
                    (iari.InspectionActionUniqueID != null && actionUniqueIds.Contains(iari.InspectionActionUniqueID) || actionIds.Contains(iari.InspectionActionID))).ConfigureAwait(false);

                foreach (var taskGroupViewModel in TaskGroups)
                {
                    await SetTaskValuesInListOfTasks(taskGroupViewModel.Tasks, actions, refItems).ConfigureAwait(false);
                }
            }
        }

        public async Task<bool> StartInspection(
            bool reload,
            bool showConfirmations = false,
            bool showMapIfApplicable = true,
            bool resuming = false,
            DateTime? statusDate = null)
        {
            var currentStatus = CurrentInspectionStatus;
            // With no InspectionTypeName and a Container category, for example, the prompt reads
            // "Are you sure you want to start this container?".
            var iTypeName = InspectionTypeName ?? (InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form ?
                "form" : InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container ?
                "container" : "inspection");

            // The confirmation is skipped for Form, Surveillance and Container categories, or
            // whenever showConfirmations is false; other categories are asked only when it is
            // true.
            var conditions = InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Form ||
                InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Surveillance ||
                InspectionTypeCategory == DatabaseValue.InspectionTypeCategory.Container ||
                !showConfirmations;

            if (conditions || await _userDialogService.ConfirmAsync($"Are you sure you want to start this {iTypeName}?", "Start").ConfigureAwait(false))
            {
                IsNewInspection = false;

                if (reload)
                {
                    await StartInspectionReload().ConfigureAwait(false);
                }

                // The map needs reload to be true as well; a null AssetType passes the SpatialType
                // check, while a SpatialType of -1 suppresses the map.
                var showHierarchy = showMapIfApplicable && MapButtonApplies && _showMapOnStart && reload && AssetType?.SpatialType != -1;

                // Calls ChangeStatus with Recommenced or Started; its third
                // argument is false only when the map is shown for a route road.
                await ChangeStatus(
                    currentStatus,
                    resuming ? DatabaseValue.InspectionStatus.Recommenced : DatabaseValue.InspectionStatus.Started,
                    !showHierarchy || !IsRouteRoad,
                    statusDate).ConfigureAwait(false);

                if (showHierarchy)
                {
                    ShowOnMap?.Invoke(this, new EventArgs());
                }

                // Once started, the hierarchy is disabled, and ShowHierarchy is raised so that
                // bound views refresh.
                AssetHierarchyViewModel.Disabled = true;

                await RaisePropertyChanged(() => ShowHierarchy).ConfigureAwait(false);

                return true;
            }

            return false;
        }

        async Task AlertAboutInactivePlannedAsset()
        {
            // Stage warnings apply only to an unsaved inspection (_id of zero or less); a stage is
            // either Planned or Inactive, so at most one of the two messages is added.
            var unset = (Inspection._id <= 0 && SelectedAsset?.Stage == DatabaseValue.AssetStage.Planned)
                ? $"{SelectedAsset} is Planned, you may want to choose a different {AssetType.Name.ToLower()}."
                : "";

            unset += (Inspection._id <= 0 && SelectedAsset?.Stage == DatabaseValue.AssetStage.Inactive)
                ? $"{SelectedAsset} is Inactive, you may want to choose a different {AssetType.Name.ToLower()}."
                : "";

            var notes = new List<string>();

            if (!string.IsNullOrWhiteSpace(unset))
            {
                notes.Add(unset);
            }

            if (!string.IsNullOrWhiteSpace(SelectedAsset?.ContractAlertNotes))
            {
                notes.Add(SelectedAsset.ContractAlertNotes);
            }

            if (!string.IsNullOrWhiteSpace(SelectedAsset?.AlertNotes))
            {
                notes.Add(SelectedAsset.AlertNotes);
            }

            if (!notes.IsNullOrEmpty())
            {
                // Notes are separated by a blank line, so a stage warning plus AlertNotes gives
                // "warning\n\nnotes"; no alert appears when every source is empty.
                await _userDialogService.AlertAsync(string.Join("\n\n", notes)).ConfigureAwait(false);
            }
        }
    }
}
