/*
 * Supplies the inspection edit screen's commands, its navigation to related records and its
 * bindable asset and direction properties. OpenSelectedAsset and OpenParentItem look up the
 * records they need, navigate to another screen, and on any exception write a critical log and
 * show an alert. ApplyContractReferenceValues is debounced through a cancellation token source
 * shared under a lock, so an older call is abandoned once a newer one starts. Property setters
 * store the value and then raise change notifications for every derived property that reads it, so
 * bindings refresh together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Plugin.DownloadManager;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using NormeTix.Models;
using NormeTix.Services;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.ContractReferences;
using NormeTix.Data.DataServices.ContractRoads;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.InspectionTypes;
using NormeTix.Data.DataServices.Jobs;
using NormeTix.Data.DataServices.Points;
using NormeTix.Data.DataServices.CapitalWorks;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.Models.Composite;
using static NormeTix.DatabaseValue;
using Point = NormeTix.Models.Point;

namespace NormeTix.ViewModels
{
	public partial class EditInspectionViewModel : MvxViewModel<EditInspectionViewModelArguments>, IInspectionTasksHandler, ITasksHandler, IEditQuickInspectionViewModelParent
	{
		private async Task OpenSelectedAsset()
		{
			try {
				_crashReportingService.RecordAction($"EditInspectionViewModel - OpenSelectedAsset - {SelectedAsset?.AssetID}", "EditInspectionViewModel");

				// A parent asset may not exist; in that case parentAsset is null and the ID 0 is
				// used for the parent asset type lookup below.
				var parentAsset = await _assetService.Repository.FindAsync(a => a._id == SelectedAsset.AssetParentAssetID);
				var assetType = await _assetTypeService.Repository.FindAsync(at => at._id == SelectedAsset.AssetTypeID);

				var parentAssetTypeID = parentAsset?.AssetTypeID ?? 0;

				var parentAssetType = await _assetTypeService.Repository.FindAsync(at => at._id == parentAssetTypeID);
				var assetTypePermissions = await _assetTypeService.GetAssetTypePermissions();

				// Bundles the asset's identity, the preferred-asset exclusion list and the
				// per-action asset type permission ID sets for the asset screen; CompanyID falls
				// back to App.CompanyID when the asset type has none.
				var viewArgs = new EditAssetViewArguments {
					AssetID = SelectedAsset.AssetID,
					AssetUniqueID = SelectedAsset.AssetUniqueID,
					AssetTypeID = SelectedAsset.AssetTypeID,
					CompanyID = assetType.CompanyID ?? App.CompanyID,
					NotAssetIDs =  await _dbSettingService.GetIDList("Preferred Assets", "0"),
					ParentAssetTypeID = parentAssetType?._id,
					AssetTypeIDsToView = assetTypePermissions.AllowedViewAssetTypeIds,
					AssetTypeIDsToCreate = assetTypePermissions.AllowedCreateAssetTypeIds,
					AssetTypeIDsToEdit = assetTypePermissions.AllowedEditAssetTypeIds,
					AssetTypeIDsToEditLocation = assetTypePermissions.AllowedEditLocationAssetTypeIds,
					AssetTypeIDsToDelete = assetTypePermissions.AllowedDeleteAssetTypeIds,
					AssetTypeIDsToEditStage = assetTypePermissions.AllowedEditStageAssetTypeIds
				};

				await NavigateTo<EditAssetTabViewModel, EditAssetViewArguments, EditAssetViewResult>(viewArgs);
			} catch (Exception ex) {
				// The sync service is resolved only on failure, to supply the last used host for
				// the server-side log entry.
				var syncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
				await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditInspectionViewModel), $"Failed to open selected asset {SelectedAsset?.AssetID}", ex, syncService.LastUsedHost);
				await _userDialogService.AlertAsync($"Failed to open the {SelectedAsset.AssetName} asset, please report this issue.");
			}
		}

		private async Task OpenParentItem()
		{
			try {
				_crashReportingService.RecordAction($"EditInspectionViewModel - OpenParentItem - {SurveillanceParentID}", "EditInspectionViewModel");
				// The parent is chosen in a fixed priority order: a job first, then a capital
				// work, then a surveillance parent inspection. Each branch returns after
				// navigating, so only one screen opens.
				if (JobID != null) {
					await NavigateTo<EditJobTabViewModel, EditJobTabViewModelArguments, EditJobTabViewModelResult>(new EditJobTabViewModelArguments {
						JobID = JobID,
						AllowRebuildPrompt = false
					});
					return;
				}

				if (CapitalWorkID != null) {
					await NavigateTo<CapitalWorkTabViewModel, CapitalWorkViewArguments, CapitalWorkViewResult>(new CapitalWorkViewArguments {
						CapitalWorkID = CapitalWorkID
					});
					return;
				}

				if (SurveillanceParentID != null) {
					// The inspection is looked up by SurveillanceParentInspectionID, although the
					// branch is entered on SurveillanceParentID. If no inspection is found,
					// nothing opens and no alert is shown.
					var inspection = await _inspectionService.Repository.FindAsync(SurveillanceParentInspectionID);

					if (inspection == null) {
						return;
					}

					var inspectionType = await _inspectionTypeService.Repository.FindAsync(inspection.InspectionTypeID);
					await NavigateTo<EditInspectionTabViewModel, EditInspectionTabViewModelArguments, EditInspectionTabViewModelResult>(new EditInspectionTabViewModelArguments {
						InspectionGroupID = inspection.InspectionGroupID,
						InspectionGroupUniqueId = inspection.InspectionGroupUniqueID,
						InspectionID = inspection._id,
						InspectionUniqueId = inspection.UniqueID,
						ContractID = inspection.ContractID,
						InspectionType = inspectionType,
						InspectionTypeCategory = (InspectionTypeCategory?)inspectionType.Category
					});
				}
			} catch (Exception ex) {
				var syncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
				// The log and alert text say "job" when JobID is set and "capital work" otherwise,
				// whichever branch actually failed.
				await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditInspectionViewModel), $"Failed to open parent {(JobID != null ? "job" : "capital work")} {SurveillanceParentID}", ex, syncService.LastUsedHost);
				await _userDialogService.AlertAsync($"Failed to open the {(JobID != null ? "job" : "capital work")} with ID: {SurveillanceParentID}, please report this issue.");
			}
		}

		public async Task ApplyContractReferenceValues(int delay = 0)
		{
			// Each call creates its own token source. Publishing it under the lock cancels the
			// previous call's source, so only the most recent call runs to the end. For example,
			// with delay 500, a call at 0 ms and another at 200 ms: the first wakes at 500 ms,
			// sees its token cancelled and returns.
			var cancellationToken = new CancellationTokenSource();

			lock (_applyContractReferenceLock)
			{
				_applyContractReferenceToken?.Cancel();
				_applyContractReferenceToken = cancellationToken;
			}

			// Another call may already have replaced and cancelled this token between the lock and
			// this check.
			if (cancellationToken.IsCancellationRequested)
			{
				return;
			}

			await Task.Delay(delay);

			// The cancellation check is repeated after each await, because a newer call may have
			// started while this one was suspended.
			if (cancellationToken.IsCancellationRequested)
			{
				return;
			}

			// For the moment at least prior to chainageChanged refactor lets only run for new inspections so any fixed chainages
			// aren't modified.
			if (IsNewInspection || Inspection._id == 0)
			{
				// With no start point chosen and EntireRoad set, the first start point in the list
				// is used for the classification lookup.
				var startPointID = SelectedStartPoint?._id;

				if (startPointID == null && EntireRoad && StartPoints is { } && StartPoints.Any())
				{
					startPointID = StartPoints[0]._id;
				}

				var instanceClassification = default(Classification);

				if (SelectedAsset != null)
				{
					// An explicit ChainageFrom wins. Otherwise a Forward direction takes the
					// asset's forward start chainage, and Reverse or a null direction takes its
					// reverse end chainage.
					var chainageFrom = ChainageFrom ?? ((Direction == Carriageway.Forward) ? SelectedAsset.ChainageFromForward : SelectedAsset.ChainageToReverse);
					var chainageTo = Inspection.ChainageTo;

					if (cancellationToken.IsCancellationRequested)
					{
						return;
					}

					instanceClassification = await _classificationService.GetClassification(SelectedAsset.AssetID, Inspection.ContractID ?? 0, SelectedAsset.AssetTypeID, SelectedAsset.RoadID, startPointID, Direction, chainageFrom, chainageTo);

					if (cancellationToken.IsCancellationRequested)
					{
						return;
					}
				}

				// References are queried even when no asset is selected; the asset, road and
				// classification arguments are then null, and a missing contract ID is passed as
				// 0.
				var references = await _contractReferenceService.ForInspection(Inspection.ContractID ?? 0, SelectedAsset?.AssetID, SelectedAsset?.ContractRoadID, instanceClassification?._id, InspectionType?._id);

				if (cancellationToken.IsCancellationRequested)
				{
					return;
				}

				// Only the first returned reference supplies the inspection's Reference1,
				// Reference2 and EstimatedDuration; an empty or null result leaves those fields
				// unchanged.
				if (!references.IsNullOrEmpty())
				{
					Inspection.Reference1 = references[0].Reference1;
					Inspection.Reference2 = references[0].Reference2;
					Inspection.EstimatedDuration = references[0].EstimatedDuration;
				}

				// Keeps references tied to an inspection task that carry at least one custom
				// value. The filter is lazy and is only evaluated when FillInActionsWithinTasks
				// enumerates it.
				var taskReferences = references.Where(cr =>
					cr.InspectionTaskID != null &&
					(
					 cr.CustomText != null ||
					 cr.CustomBit  != null ||
					 cr.CustomDate != null ||
					 cr.CustomNumber != null ||
					 cr.CustomReferenceItemID != null
					)
				);

				if (cancellationToken.IsCancellationRequested)
				{
					return;
				}

				// Pushes the matching custom values into the actions of the current task groups;
				// IsNewInspection is passed so the service can treat a new inspection differently.
				await _contractReferenceService.FillInActionsWithinTasks(taskReferences, _taskGroups, IsNewInspection);
			}
		}

		/// <summary>
		/// Callbacks assigned from outside, so this view model can ask its owner to create an
		/// inspection group or pause sibling inspections.
		/// </summary>
		public Func<Task> CreateInspectionGroupAction { get; set; }
		public Func<Task> PauseOtherInspectionsInGroupAction { get; set; }

		public bool Changed { get; private set; }

		public Inspection Inspection { get; private set; }

		/// <summary>
		/// Each of these delegates wraps a private populate or confirm method so other components
		/// can call it. _contractChanged is read when the delegate runs, not when the property is
		/// read.
		/// </summary>
		public Func<Task> PopulateAssetFunction => async () => {
			await PopulateAsset(_contractChanged);
		};

		public Func<Task> PopulateAssetNoProximityFunction => async () => {
			await PopulateAssetNoProximity(false);
		};

		public Func<Task> PopulateStartPointFunction => async () => {
			await PopulateStartPoint();
		};

		public Func<Task> PopulateEndPointFunction => async () => {
			await PopulateEndPoint();
		};
		public Func<Task<bool>> ConfirmSaveNewFormInspectionIfNecessaryAction => async () => {
			return await ConfirmSaveNewIfNecessary();
		};

		public MvxObservableCollection<AssetTypeGroupedByName> JobAssetTypes
		{
			get => _jobAssetTypes;
			set => SetProperty(ref _jobAssetTypes, value, nameof(JobAssetTypes));
		}

		/// <summary>
		/// Scanning is allowed only when the asset picker is not disabled and the separate scan
		/// flag is set.
		/// </summary>
		public bool ScanAssetEnabled => !AssetDisabled && _scanAssetEnabled;

		/// <summary>
		/// Each command is expression-bodied, so every read of the property builds a new command
		/// instance.
		/// </summary>
		public ICommand OpenAssetCommand => new MvxAsyncCommand(OpenSelectedAsset);
		public ICommand BothDirectionsCommand => new MvxAsyncCommand(ChangeBothDirections);
		public ICommand EntireRoadCommand => new MvxAsyncCommand(ChangeEntireRoad);
		public ICommand StartOrResumeWithConfirmCommand => new MvxAsyncCommand(StartOrResumeWithConfirm);
		/// <summary>
		/// The start and complete commands pass every boolean flag as true.
		/// </summary>
		public ICommand StartInspectionCommand => new MvxAsyncCommand(async () => await StartOrResumeInspection(true, true, true, true, true));
		public ICommand CompleteInspectionCommand => new MvxAsyncCommand(async () => await CompleteInspection(true, true, true));
		public ICommand StopInspectionCommand => new MvxAsyncCommand(StopInspection);
		/// <summary>
		/// Showing the map is left to whoever subscribes to ShowOnMap; with no subscriber, nothing
		/// happens.
		/// </summary>
		public ICommand MapViewCommand => new MvxCommand(() => ShowOnMap?.Invoke(this, new EventArgs()));

		public ICommand SelectAllQuickInspectionsCommand => new MvxAsyncCommand(SelectAllQuickInspections);

		public ICommand ViewJobsCommand => new MvxAsyncCommand(ViewJobs);
		public ICommand AddJobCommand => new MvxAsyncCommand(AddNewJob);
		public ICommand AddNewJobForAssetTypeCommand => new MvxAsyncCommand<AssetTypeGroupedByName>(AddNewJobForAssetType);

		public ICommand ViewPhotosCommand => new MvxAsyncCommand(ViewPhotos);
		public ICommand AddPhotoCommand => new MvxAsyncCommand(AddPhoto);

		public ICommand StartPointSelectedCommand => new MvxAsyncCommand<Point>(StartPointSelected);
		public ICommand EndPointSelectedCommand => new MvxAsyncCommand<Point>(EndPointSelected);

		public ICommand AssetSelectedCommand => new MvxAsyncCommand<AssetWithContractRoad>(AssetSelected);
		public ICommand ForwardSelectedCommand => new MvxAsyncCommand(ForwardSelectedCommandAction);
		public ICommand ReverseSelectedCommand => new MvxAsyncCommand(ReverseSelectedCommandAction);
		public ICommand DetermineClosestChainageFromOnSelectedAssetCommand => new MvxAsyncCommand(DetermineClosestChainageFromOnSelectedAsset);
		public ICommand DetermineClosestChainageToOnSelectedAssetCommand => new MvxAsyncCommand(DetermineClosestChainageToOnSelectedAsset);
		public ICommand ScanAssetBarcodeCommand => new MvxAsyncCommand(AskForNewAssetWhenAssetSelectedIsNull);
		public ICommand OpenParentItemCommand => new MvxAsyncCommand(OpenParentItem);

		private bool _assetLoading = true;

		public bool AssetLoading
		{
			get => _assetLoading;
			set
			{
				// AssetDisabled and ScanAssetEnabled are raised by hand because bindings are not
				// told when the loading flag they depend on changes.
				SetProperty(ref _assetLoading, value);

				RaisePropertyChanged(() => AssetDisabled);
				RaisePropertyChanged(() => ScanAssetEnabled);
			}
		}

		public List<AssetWithContractRoad> Assets
		{
			get => assetsUnderlying;
			set
			{
				// AssetNames and AssetsArray are computed from this list on every read, so they
				// are re-announced whenever the list is replaced.
				SetProperty(ref assetsUnderlying, value);

				RaisePropertyChanged(() => AssetNames);
				RaisePropertyChanged(() => AssetsArray);
			}
		}

		public AssetWithContractRoad[] AssetsArray => Assets.ToArray();

		public string[] AssetNames
		{
			get
			{
				// The names come from each asset's ToString, the same text SelectedAssetName
				// shows.
				return assetsUnderlying.Select(asset => asset.ToString()).ToArray();
			}
		}

		private AssetWithContractRoad _selectedAsset;

		public AssetWithContractRoad SelectedAsset
		{
			get
			{
				return _selectedAsset;
			}
			set
			{
				// After storing the asset, every visibility, button and chainage property that
				// depends on it is re-announced. AssetDetailsVisible appears twice in the list,
				// which only raises one extra notification.
				SetProperty(ref _selectedAsset, value);

				RaisePropertyChanged(() => SelectedAssetName);
				RaisePropertyChanged(() => PointDisabled);
				RaisePropertyChanged(() => InspectionHeaderText);
				RaisePropertyChanged(() => IsAssetSelected);
				RaisePropertyChanged(() => AssetDetailsVisible);
				RaisePropertyChanged(() => AssetDetailsButtonText);
				RaisePropertyChanged(() => StatusButtonsVisible);
				RaisePropertyChanged(() => MapButtonApplies);
				RaisePropertyChanged(() => CanEditLocation);
				RaisePropertyChanged(() => ShowChainageFromButton);
				RaisePropertyChanged(() => ShowChainageFromProgress);
				RaisePropertyChanged(() => ShowChainageToButton);
				RaisePropertyChanged(() => ShowChainageToProgress);
				RaisePropertyChanged(() => AssetDetailsVisible);
				RaisePropertyChanged(() => EntireRoadVisible);
				RaisePropertyChanged(() => AssetHasBothDirections);
				RaisePropertyChanged(() => DirectionVisible);
				RaisePropertyChanged(() => PointsVisible);
				RaisePropertyChanged(() => ChainagesVisible);
				RaisePropertyChanged(() => MapVisible);
				RaisePropertyChanged(() => ChainageDescriptionVisible);

				// Views that manage the map button themselves are signalled through this event as
				// well as through the property notifications.
				UpdateMapButtonVisibility?.Invoke(this, new EventArgs());
			}
		}

		private AssetType _assetType;

		public AssetType AssetType
		{
			get
			{
				return _assetType;
			}
			set
			{
				// The asset type controls visibility, linearity, location, map and job-creation
				// flags, so all of those are re-announced.
				SetProperty(ref _assetType, value);

				RaisePropertyChanged(() => AssetVisible);
				RaisePropertyChanged(() => EntireRoadVisible);
				RaisePropertyChanged(() => DirectionVisible);
				RaisePropertyChanged(() => PointsVisible);
				RaisePropertyChanged(() => AssetDetailsVisible);
				RaisePropertyChanged(() => AssetTypeName);
				RaisePropertyChanged(() => IsAssetTypeLinear);
				RaisePropertyChanged(() => StatusButtonsVisible);
				RaisePropertyChanged(() => MapButtonApplies);
				RaisePropertyChanged(() => MapVisible);
				RaisePropertyChanged(() => HasLocation);
				RaisePropertyChanged(() => ChainageDescriptionVisible);
				RaisePropertyChanged(() => CanAddJobs);

				UpdateMapButtonVisibility?.Invoke(this, new EventArgs());
			}
		}

		public List<RoadCarriageway> RoadCarriageways
		{
			get
			{
				return _roadCarriageways;
			}
			set
			{
				SetProperty(ref _roadCarriageways, value);

				// Only the both-directions toggle depends on the available carriageways.
				RaisePropertyChanged(() => BothDirectionsVisible);
			}
		}

		public Contract SelectedContract { get; set; }

		public string HeaderText
		{
			get { return _headerText; }
			set { SetProperty(ref _headerText, value); }
		}

		public string SelectedAssetName => _selectedAsset?.ToString();

		private Carriageway? _direction;

		public Carriageway? Direction
		{
			get
			{
				return _direction;
			}
			set
			{
				SetProperty(ref _direction, value);

				// The direction is copied into the inspection as its integer value and then into
				// each child inspection.
				if(Inspection != null)
				{
					Inspection.Carriageway = (int?)value;

					if(ChildInspections != null)
					{
						foreach (var childInspection in ChildInspections)
						{
							// A child linked to an other-direction inspection gets the opposite
							// carriageway: parent 0 gives child 1, parent 1 gives child 0, and a
							// null parent also gives 0. Other children copy the parent value,
							// including null.
							if(childInspection.OtherDirectionInspectionID != null)
							{
								childInspection.Carriageway = (Inspection.Carriageway == 0) ? 1 : 0;
							}
							else
							{
								childInspection.Carriageway = Inspection.Carriageway;
							}
						}
					}
				}

				// Chainages depend on direction; a property setter cannot await, so the
				// recalculation runs without being awaited.
				TaskExtensions.DoNotAwait(RecalculateChainages());

				RaisePropertyChanged(() => DirectionInt);
				RaisePropertyChanged(() => ForwardSelected);
				RaisePropertyChanged(() => ReverseSelected);
				RaisePropertyChanged(() => ChainageDescription);
			}
		}

		public bool ForwardSelected => Direction == DatabaseValue.Carriageway.Forward;
		public bool ReverseSelected => Direction == DatabaseValue.Carriageway.Reverse;

		/// <summary>
		/// A null direction is reported as Forward's integer value.
		/// </summary>
		public int DirectionInt => (int)(Direction ?? DatabaseValue.Carriageway.Forward);
	}
}
