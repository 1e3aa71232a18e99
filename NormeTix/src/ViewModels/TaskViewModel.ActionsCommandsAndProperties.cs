/*
 * Holds the actions, commands and bound properties of one form task, whose data comes from `_task`
 * and whose answer is kept in `Action`. The static `PushTaskValuesToAsset` writes linked field
 * values back to assets once permission checks pass and, when asked, the user confirms. `Save` and
 * the debounced `SaveAfterDelay` both store the action and then sync multi-select reference items.
 * `SaveAfterDelay` shares a cancel token in `_cancelSaveAction`, so only the latest pending call
 * saves. Property setters raise notices for the properties derived from them.
 * `SelectedReferenceItem` also makes every other task in the parent re-evaluate its expressions.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.Repository;
using NormeTix.Extras;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;

namespace NormeTix.ViewModels
{
    public abstract partial class TaskViewModel : MvxViewModel
    {
        /// <summary>
        /// Writes field values back to their assets, one distinct asset at a time, using comparer
        /// results that put the main asset before others. Each asset is saved only if the user's
        /// company may update that asset type's attributes. If the type belongs to another company,
        /// that company must also allow it under the contract. When `confirmAlertWithDetails` is
        /// true, the user must also accept a dialog.
        /// </summary>
        public static async Task PushTaskValuesToAsset(int mainAssetId, List<AssetUpdateDetails> updateDetails, bool confirmAlertWithDetails, int contractID)
        {
            // An empty list does nothing, not even resolve the services.
            if (updateDetails.Count > 0)
            {
                var changedAssets = updateDetails.Select(ud => ud.Asset).Distinct().Select(asset => asset).OrderBy(asset => asset, Comparer<Asset>.Create((a1, a2) => a1._id == mainAssetId ? -1 : 1));

                var userDialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
                var assetRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<Asset>>();
                var assetReferenceItemRepository = Mvx.IoCProvider.Resolve<IWritableRepositoryAsync<AssetReferenceItem>>();
                var assetTypeRepository = Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<AssetType>>();
                var permissionsService = Mvx.IoCProvider.Resolve<IPermissionsService>();

                foreach (var changedAsset in changedAssets)
                {
                    // Without confirmation every permitted asset is committed; with it, the dialog
                    // answer decides.
                    var commitChanges = !confirmAlertWithDetails;
                    var assetType = await assetTypeRepository.FindAsync(changedAsset.AssetTypeID);
                    var mayPushAssetValues = await permissionsService.IsUserAllowedByUsersCompany(null, "Device - Update Asset Attributes by Linked Form Fields", false, "AssetType", assetType._id);

                    // Both checks must pass for another company's type; a null `CompanyID` is
                    // passed on as 0.
                    if (mayPushAssetValues && assetType.CompanyID != App.CompanyID)
                    {
                        mayPushAssetValues = mayPushAssetValues && await permissionsService.IsUsersCompanyAllowedByCompany(assetType.CompanyID.GetValueOrDefault(), contractID, null, "Device - Update Asset Attributes by Linked Form Fields", false, "AssetType", assetType._id);
                    }

                    if (mayPushAssetValues)
                    {
                        if (confirmAlertWithDetails)
                        {
                            // Lists one bullet per detail for this asset, so two details for a
                            // pump give two "will be set to" lines.
                            var confirmationMessage = $"Would you like to also update the {assetType.Name}, {changedAsset} with the following information:\n\n";
                            foreach (var updateDetails_ in updateDetails.Where(ud => ud.Asset == changedAsset))
                            {
                                confirmationMessage += $"    * {updateDetails_.AssetDefinitionDisplayName} will be set to {updateDetails_.Value} \n\n";
                            }
                            commitChanges = await userDialogs.ConfirmAsync(confirmationMessage, okText: "Yes", cancelText: "No");
                        }

                        if (commitChanges)
                        {
                            // The asset is saved before its reference items; items from all of its
                            // details are flattened, and details with a null item list are
                            // skipped.
                            await assetRepository.InsertOrUpdateAsync(changedAsset);
                            foreach (var assetReferenceItem in updateDetails.Where(ud => ud.Asset == changedAsset).Where(ud => ud.AssetReferenceItems != null).SelectMany(a => a.AssetReferenceItems))
                            {
                                await assetReferenceItemRepository.InsertOrUpdateAsync(assetReferenceItem);
                            }
                        }
                    }
                }
            }
        }

        /*
            Method GoToHyperLink to open a web page in external browser that was linked in TaskName like "Google|https://www.google.com/". 
        */
        public async Task GoToHyperlink()
        {
            var urlRegex = new Regex(@"(https?|ftp|file)://[-a-zA-Z0-9+&@#/%?=~_|!:,.;]*[-a-zA-Z0-9+&@#/%=~_|]", RegexOptions.IgnoreCase);
            // Matching ignores case, so the opened link keeps its original casing.
            var matches = urlRegex.Matches(HyperlinkURL);
            
            // Only the first URL is opened; no match, such as an empty `HyperlinkURL`, does
            // nothing.
            if (matches.Count > 0)
            {
                await BrowserUtility.OpenAsync(matches[0].Value, BrowserLaunchMode.External);
            }
        }

        /// <summary>
        /// Opens a link found in `CustomText`. Several links give an action sheet to pick one, a
        /// single link opens at once, and none does nothing.
        /// </summary>
        public async Task GoToURLs()
        {
            if (CustomText == null)
                return;

            var urlRegex = new Regex(@"(https?|ftp|file)://[-a-zA-Z0-9+&@#/%?=~_|!:,.;]*[-a-zA-Z0-9+&@#/%=~_|]", RegexOptions.IgnoreCase);
            var matches = urlRegex.Matches(CustomText);
            
            if(matches.Count > 1)
            {
                var userDialogService = Mvx.IoCProvider.Resolve<IUserDialogs>();
                var actions = matches.Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value).ToArray();

                // The cancel choice comes back as the button text, which the next check compares
                // against.
                var selection = await userDialogService.ActionSheetAsync("Open link in browser", "Cancel", null, null, actions);

                if (selection != "Cancel")
                {
                    await BrowserUtility.OpenAsync(selection, BrowserLaunchMode.External);
                }

            } else if (matches.Count == 1) {

                await BrowserUtility.OpenAsync(matches[0].Value, BrowserLaunchMode.External);
            }

            
        }


        /// <summary>
        /// Lets a view ask the parent view model to confirm saving a new form, without holding a
        /// reference to the parent.
        /// </summary>
        public Func<Task<bool>> ConfirmSaveNewFormInspectionIfNecessaryAction => async () => await _parentViewModel.ConfirmSaveNewIfNecessary();

        #region Action Methods
        /// <summary>
        /// Only an enabled task may take a location, and overwriting an existing one needs
        /// confirmation. X holds longitude and Y latitude, and the text is a WKT point in the same
        /// order. Longitude -79.4 and latitude 43.7 give "POINT (-79.4 43.7)".
        /// </summary>
        public async Task SetCustomLocationCommandAction()
        {
            if (!TaskEnabled)
                return;

            var locationTrackingService = Mvx.IoCProvider.Resolve<ILocationTrackingService>();
            var userDialogService = Mvx.IoCProvider.Resolve<IUserDialogs>();
            var confirm = true;

            if (CustomLocation != null)
                confirm = await userDialogService.ConfirmAsync("Are you sure you want to update the value in " + TaskName + "?");

            if (confirm)
            {
                // A missing service, location or coordinates all lead to the alert below.
                var currentCoordinates = locationTrackingService?.CurrentLocation?.Coordinates;

                if (currentCoordinates != null)
                {

                    CustomLocation = new Coordinate(){X = currentCoordinates.Longitude, Y = currentCoordinates.Latitude};
                    CustomText = $"POINT ({CustomLocation.X} {CustomLocation.Y})";
                }
                else
                    await userDialogService.AlertAsync("Failed to get the current location.  Please ensure that location services are enabled on your device.");
            }
        }

        /// <summary>
        /// Resets only the bound value matching the field type. Number and BitNullable share
        /// `CustomNumberString`, and a location clears both its coordinate and its text. Types not
        /// listed are left unchanged.
        /// </summary>
        private void ClearActionValue()
        {
            switch ((DatabaseValue.TaskFieldType)_task.FieldType)
            {
                case DatabaseValue.TaskFieldType.Bit:
                    CustomBit = null;
                    break;
                case DatabaseValue.TaskFieldType.Number:
                case DatabaseValue.TaskFieldType.BitNullable:
                    CustomNumberString = null;
                    break;
                case DatabaseValue.TaskFieldType.Datetime:
                    CustomDate = null;
                    break;
                case DatabaseValue.TaskFieldType.Location:
                    CustomLocation = null;
                    CustomText = null;
                    break;
                case DatabaseValue.TaskFieldType.String:
                    CustomText = null;
                    break;
                case DatabaseValue.TaskFieldType.SingleSelectDropDown:
                case DatabaseValue.TaskFieldType.SingleSelectDropdownWithText: 
                    SelectedReferenceItem = null;
                    break;
                case DatabaseValue.TaskFieldType.MultiSelectDropDown:
                    // Unchecks every item in place instead of replacing the collection.
                    ReferenceItems.ToList().ForEach(ri => ri.Checked = false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Tells whether the task holds an answer for its field type; types not listed count as
        /// filled.
        /// </summary>
        private bool ActionHasValue()
        {
            switch ((DatabaseValue.TaskFieldType)_task.FieldType)
            {
                case DatabaseValue.TaskFieldType.Bit:
                    return CustomBit.HasValue;
                case DatabaseValue.TaskFieldType.BitNullable:
                    // Reads the stored action rather than a bound property, so a task with no
                    // `Action` yet counts as empty.
                    return Action?.CustomNumber != null;
                case DatabaseValue.TaskFieldType.Datetime:
                    return CustomDate.HasValue;
                case DatabaseValue.TaskFieldType.Number:
                    return CustomNumber.HasValue;
                case DatabaseValue.TaskFieldType.String:
                case DatabaseValue.TaskFieldType.Location:
                    return !string.IsNullOrWhiteSpace(CustomText);
                case DatabaseValue.TaskFieldType.SingleSelectDropDown:
                case DatabaseValue.TaskFieldType.SingleSelectDropdownWithText: 
                    return SelectedReferenceItem != null;
                case DatabaseValue.TaskFieldType.MultiSelectDropDown:
                    return ReferenceItems.Any(ri => ri.Checked);
                default:
                    return true;
            }
        }

        /// <summary>
        /// Debounces saves. Each call cancels the previous pending token and installs its own, and
        /// after the delay only the newest call goes on. With a 1000 ms delay and calls at 0 and
        /// 300 ms, the first is cancelled and one save runs at about 1300 ms. Nothing happens
        /// unless `SaveImmediately` is set.
        /// </summary>
        private async Task SaveAfterDelay(int delay)
        {
            if (!SaveImmediately)
                return;

            _cancelSaveAction?.Cancel();
            var thisChangeLocationCall = new TaskCancel();
            _cancelSaveAction = thisChangeLocationCall;
            
            await Task.Delay(delay);

            if (thisChangeLocationCall.Cancelled)
                return;

            // Uses the owner kept in `_ownerID` and `_ownerUniqueID`, not passed-in values.
            await SaveAction(_ownerID, _ownerUniqueID);

            await SetStatusAndSaveActionReferenceItems(_ownerID);
        }

        /// <summary>
        /// Returns true when nothing changed and no forced save was asked for. Otherwise it creates
        /// the action if needed and ANDs the results of saving the action and committing photos.
        /// </summary>
        public async Task<bool> Save(int ownerID, string ownerUniqueID, bool saveIfUnchanged = false)
        {
            var result = true;

            // Get out if there aren't any changes to save.
            if (!Changed && !saveIfUnchanged)
                return result;

            if (Action == null)
                Action = CreateAction();

            result &= await SaveAction(ownerID, ownerUniqueID);
            // The photo commit still runs when the action save failed, because the right side of
            // `&=` is always awaited.
            result &= await CommitPhotos();

            // The reference-item sync never affects the returned result.
            await SetStatusAndSaveActionReferenceItems(ownerID);

            return result;
        }

        /// <summary>
        /// Applies only to a multi-select task with loaded items; a null stored list saves nothing.
        /// Say A and B are stored and B and C are checked. A is saved as inactive, C is added new,
        /// and B is taken off the list so it is not saved again.
        /// </summary>
        private async Task SetStatusAndSaveActionReferenceItems(int ownerID)
        {
            if (ReferenceItems != null && FieldType == DatabaseValue.TaskFieldType.MultiSelectDropDown)
            {
                // Mark all of the Action Reference Items as inactive.
                var actionReferenceItems = (await GetActionReferenceItemsForOwner(ownerID))?.ToList();

                if (actionReferenceItems == null)
                    return;

                actionReferenceItems.ForEach(ari => ari.Status = 1);

                // Activate any checked items or add them if there isn't one already.
                foreach (var item in ReferenceItems)
                {
                    if (item.Checked)
                    {
                        // Stored rows are matched to checkable items by `ReferenceItemID` against
                        // the item `ID`.
                        var actionReferenceItem = actionReferenceItems.FirstOrDefault(ari => ari.ReferenceItemID == item.ID);

                        if (actionReferenceItem != null)
                        {
                            // Removing from actionReferenceItems will leave whatever is left to be saved as removed.
                            actionReferenceItems.Remove(actionReferenceItem);
                        }                                               
                        else
                        {
                            // This one wasn't in the list so add it.
                            actionReferenceItems.Add(CreateActionReferenceItem(item));
                        }
                    }
                }

                // Save actionReferenceItems.
                await SaveActionReferenceItems(actionReferenceItems);
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each command getter here builds a new command object on every read.
        /// </summary>
        public ICommand CustomBitCheckedCommand
        {
            get
            {
                return new MvxCommand(CustomBitChecked);
            }
        }

        public ICommand CustomDatePickerOpenCommand
        {
            get
            {
                return new MvxAsyncCommand(CustomDatePickerOpen);
            }
        }

        public ICommand ExpertCheckedCommand
        {
            get
            {
                return new MvxCommand(ExpertChecked);
            }
        }

        public ICommand NullableBitValueSelectedCommand
        {
            get
            {
                return new MvxCommand<EnumerationModel>(NullableBitValueSelected);
            }
        }

        /// <summary>
        /// Yes, No and N/A map to 1, 0 and 2, the same values used by `NullableBitOptions` and
        /// `NullableBitString`.
        /// </summary>
        public ICommand YesSelectedCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    NullableBitValue = 1;
                });
            }
        }

        public ICommand NoSelectedCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    NullableBitValue = 0;
                });
            }
        }

        public ICommand NASelectedCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    NullableBitValue = 2;
                });
            }
        }

        public ICommand ClickedAndroid
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // The view model itself is passed as the sender.
                    TaskClickedAndroid?.Invoke(this, new EventArgs());

                });
            }
        }
        
        public ICommand SetCustomLocationCommand
        {
            get
            {
                return new MvxAsyncCommand(SetCustomLocationCommandAction);
            }
        }

        public ICommand ViewTaskPhotosCommand
        {
            get
            {
                return new MvxAsyncCommand(ViewOrAddTaskPhotos);
            }
        }

        public ICommand DownloadOrOpenImageCommand
        {
            get
            {
                return new MvxAsyncCommand(DownloadOrOpenPhoto);
            }
        }

        public ICommand DeleteSignatureCommand
        {
            get
            {
                return new MvxAsyncCommand(DeleteSignature);
            }
        }

        public ICommand CreateSignatureCommand
        {
            get
            {
                return new MvxAsyncCommand(CreateSignature);
            }
        }

        public ICommand ReferenceItemSelectedCommand
        {
            get
            {
                return new MvxAsyncCommand<ReferenceItem>(ReferenceItemSelected);
            }
        }

        public ICommand ReferenceItemsSetCommand
        {
            get
            {
                return new MvxAsyncCommand<ICheckableViewModel[]>(ReferenceItemsSet);
            }
        }

        public ICommand ClearDateValueCommand
        {
            get
            {
                // Clears the date straight away, with none of the confirmation that location
                // changes use.
                return new MvxCommand(() => CustomDate = null);
            }
        }

        public ICommand AddNewJobForAssetTypeCommand
        {
            get
            {
                return new MvxAsyncCommand<AssetTypeGroupedByName>(AddNewJobForAssetType);
            }
        }

        public ICommand OpenTaskJobCommand
        {
            get
            {
                return new MvxAsyncCommand(OpenTaskJob);
            }
        }
        
        public ICommand GoToHyperlinkCommand
        {
            get
            {
                return new MvxAsyncCommand(GoToHyperlink);
            }
        }

        public ICommand GoToURLsCommand
        {
            get
            {
                return new MvxAsyncCommand(GoToURLs);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Casts the stored integer field type to the enum that the switches here use.
        /// </summary>
        public DatabaseValue.TaskFieldType FieldType => (DatabaseValue.TaskFieldType)_task.FieldType;

        /// <summary>
        /// The expression result is XORed with the inverted flag. With the flag set, the expression
        /// decides: true gives required. With the flag clear, the expression is inverted: true
        /// gives optional, false gives required.
        /// </summary>
        public bool Required => !_task.Required ^ EvaluateRequiredExpression();

        public string TaskName => _task.Name;

        /// <summary>
        /// Adds "*" to the name of a required task.
        /// </summary>
        public string TaskLabelText => TaskName + (Required ? "*" : string.Empty);

        /// <summary>
        /// A name saved on the action wins. Otherwise it is the text before the first '|' in the
        /// task name, so "Docs|x" gives "Docs", and a name without '|' is returned whole.
        /// </summary>
        public string HyperlinkLabel
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Action?.Name))
                {
                    return Action.Name; 
                }

                return _task.Name.Split('|') is var urlComponents && urlComponents.Length > 0 ? urlComponents[0] : string.Empty;

            }
        }

        /// <summary>
        /// Text saved on the action wins. Otherwise it is the second '|' segment of the task name,
        /// and a name with no '|' gives an empty string.
        /// </summary>
        public string HyperlinkURL
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Action?.CustomText))
                {
                    return Action.CustomText;
                }
                return _task.Name.Split('|') is var urlComponents && urlComponents.Length > 1 ? urlComponents[1] : string.Empty;
            }
        }

        public int? ReferenceID => _task.ReferenceID;

        public int? ParentTaskID => _task.ParentID;

        public int? AssetDefinitionID => _task.AssetDefinitionID;

        public List<ReferenceItem> AllReferenceItems
        {
            get
            {
                return _allReferenceItems;
            }
            set
            {
                SetProperty(ref _allReferenceItems, value);
            }
        }

        /// <summary>
        /// `ReferenceItemArray` is a snapshot of this collection, so it is raised with it.
        /// </summary>
        public MvxObservableCollection<ICheckableViewModel> ReferenceItems
        {
            get
            {
                return _referenceItems;
            }
            set
            {
                SetProperty(ref _referenceItems, value);
                RaisePropertyChanged(() => ReferenceItemArray);
            }
        }

        public ICheckableViewModel[] ReferenceItemArray => ReferenceItems.ToArray();

        /// <summary>
        /// Setting a parent reference re-filters this task's items from the parent and subscribes
        /// to the parent's dropdown changes. It raises `TaskEnabled` and the signature properties,
        /// which can depend on the parent.
        /// </summary>
        public TaskViewModel TaskWithParentReference
        {
            get
            {
                return _taskWithParentReference;
            }
            set
            {
                SetProperty(ref _taskWithParentReference, value);

                UpdateReferenceItemsFromParents(_taskWithParentReference);

                if (_taskWithParentReference != null)
                    _taskWithParentReference.DropdownChanged += InspectionTaskWithParentReference_DropdownChanged;

                RaisePropertyChanged(() => TaskEnabled);

                RaiseSignatureProperties();
            }
        }

        /// <summary>
        /// Creates the action if needed and stores the item's id, or null to clear. The id goes
        /// into `CustomNumber` when the task's asset definition has a `SourceTable`, and into
        /// `CustomReferenceItemID` otherwise. Every group then re-checks its visibility and every
        /// other task re-evaluates its expressions, since their rules may depend on this choice.
        /// The task is marked changed.
        /// </summary>
        public ReferenceItem SelectedReferenceItem
        {
            get
            {
                return _selectedReferenceItem;
            }
            set
            {
                SetProperty(ref _selectedReferenceItem, value);

                if (Action == null)
                    Action = CreateAction();

                var expectedAssetDefinition = _assetDefinitions.Find(ad => ad._id == AssetDefinitionID);
                if (expectedAssetDefinition != null && !string.IsNullOrWhiteSpace(expectedAssetDefinition.SourceTable))
                {
                    // This dropdown is selecting a related object (sourceTable), like attributesTypes.
                    Action.CustomNumber = value?._id;
                }
                else
                {
                    Action.CustomReferenceItemID = value?._id;
                }

                RaisePropertyChanged(() => CustomReferenceItemName);

                RaisePropertyChanged(() => TaskVisible);

                foreach (var taskGroup in _parentViewModel.TaskGroups)
                {
                    taskGroup.RaiseGroupVisibleChanged();
                    taskGroup.Tasks.ForEach((TaskViewModel task) =>
                    {
                        if (task != this)
                        {
                            task.UpdateStateFromExpressions();
                        }
                    });
                }

                Changed = true;
            }
        }

        /// <summary>
        /// Raises the derived array snapshot along with the collection.
        /// </summary>
        public MvxObservableCollection<ReferenceItem> ReferenceItemModels
        {
            get
            {
                return _referenceItemModels;
            }
            set
            {
                SetProperty(ref _referenceItemModels, value);
                RaisePropertyChanged(() => ReferenceItemModelArray);
            }
        }

        public ReferenceItem[] ReferenceItemModelArray => ReferenceItemModels.ToArray();

        public MvxObservableCollection<AssetTypeGroupedByName> JobAssetTypes
        {
            get
            {
                return _jobAssetTypes;
            }
            set
            {
                SetProperty(ref _jobAssetTypes, value);
            }
        }
        
        /// <summary>
        /// Builds a new collection on each read, with values 1 for Yes, 0 for No and 2 for N/A.
        /// </summary>
        public MvxObservableCollection<EnumerationModel> NullableBitOptions => new MvxObservableCollection<EnumerationModel>
                                                                                (
                                                                                    new List<EnumerationModel>()
                                                                                    {
                                                                                        new EnumerationModel() {Value = 1, Description = "Yes"},
                                                                                        new EnumerationModel() {Value = 0, Description = "No"},
                                                                                        new EnumerationModel() {Value = 2, Description = "N/A"}
                                                                                    }
                                                                                );

        /// <summary>
        /// Any other value, null included, shows as empty text.
        /// </summary>
        public string NullableBitString => NullableBitValue switch
        {
            1 => "Yes",
            2 => "N/A",
            0 => "No",
            _ => string.Empty
        };

        public EnumerationModel[] NullableBitOptionsArray => NullableBitOptions.ToArray();

        /// <summary>
        /// A plain property that raises no change notice, so views bind to the derived properties
        /// instead.
        /// </summary>
        public IAction Action { get; set; }

        public IPhoto TaskPhoto
        {
            get
            {
                return _taskPhoto;
            }
            set
            {
                SetProperty(ref _taskPhoto, value);
            }
        }

        /// <summary>
        /// The photo and signature button states depend on this collection, so all of them are
        /// raised here.
        /// </summary>
        public MvxObservableCollection<IPhoto> ActionPhotos
        {
            get
            {
                return _actionPhotos;
            }
            set
            {
                SetProperty(ref _actionPhotos, value);
                RaisePropertyChanged(() => HasPhotos);
                RaisePropertyChanged(() => ShowPhotoButton);
                RaisePropertyChanged(() => ShowViewPhotoButton);
                RaisePropertyChanged(() => ShowAddPhotoButton);
                RaiseSignatureProperties();
            }
        }

        /// <summary>
        /// `HasJob` and `ShowAddJobButton` are derived from the job, so both are raised.
        /// </summary>
        public Job Job
        {
            get
            {
                return _job;
            }
            set
            {
                SetProperty(ref _job, value);
                RaisePropertyChanged(() => HasJob);
                RaisePropertyChanged(() => ShowAddJobButton);
            }
        }

        /// <summary>
        /// Setting it passes the same value to every child task, and so down through their
        /// children. Notices are raised for the dependent properties rather than for `CanEdit`
        /// itself.
        /// </summary>
        public bool CanEdit
        {
            get
            {
                return _canEdit;
            }
            set
            {
                _canEdit = value;

                if (ChildTasks != null)
                    // Set all children CanEdit as well.
                    foreach(var task in ChildTasks)
                    {
                        task.CanEdit = value;
                    }

                RaisePropertyChanged(() => TaskEnabled);
                RaisePropertyChanged(() => ShowAddPhotoButton);
                RaisePropertyChanged(() => ShowPhotoButton);
                RaisePropertyChanged(() => ShowClearButton);

                RaiseSignatureProperties();


            }
        }

        #endregion
    }
}
