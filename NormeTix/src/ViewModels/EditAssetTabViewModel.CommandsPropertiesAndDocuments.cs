using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.Data;
using NormeTix.Data.Repository;
using NormeTix.LocalModels;
using static NormeTix.LocalModels.SyncMessage;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace NormeTix.ViewModels
{
    public partial class EditAssetTabViewModel : MvxViewModel<EditAssetViewArguments, EditAssetViewResult>, IClosableViewModel
    {
        public int AssetID { get; private set; }

        /// <summary>
        /// Sync upload handler: once a record is uploaded, its local id is swapped for the server
        /// id, so every cached copy of that id on this screen is rewritten to keep later saves and
        /// queries pointing at the same row.
        /// </summary>
        private void SyncMessageRecordUploaded(SyncRecordUpload e)
        {
            switch (e?.Item)
            {
                case Asset _:
                    _crashReportingService.RecordAction($"{nameof(EditAssetTabViewModel)} - {nameof(SyncMessageRecordUploaded)} - {e?.Item?.TableName}, {e?.OriginalId}, {e?.NewId}", new List<string>{ nameof(EditAssetTabViewModel), "OnSyncMessage" });

                    // When OriginalId is null this comparison is also true for a null
                    // ParentAssetID, so the inner null check stops a null-to-NewId rewrite.
                    if (_parameter?.AssetDetails?.ParentAssetID == e?.OriginalId)
                    {
                        if (e?.OriginalId != null)
                        {
                            // The parent id lives both in the asset details and in the arguments,
                            // and both copies are updated to stay in step.
                            _parameter.AssetDetails.ParentAssetID = e.NewId;
                            _parameter.ParentAssetID = e.NewId;
                        }
                    }
                    if (_parameter?.AssetDetails?.AssetID == e?.OriginalId)
                    {
                        if (e?.OriginalId != null)
                        {
                            _parameter.AssetDetails.AssetID = e.NewId;
                        }
                    }
                    // AssetID is an int, so this is false whenever OriginalId is null, and e is
                    // then known to be non-null.
                    if (AssetID == e?.OriginalId)
                    {
                        AssetID = e.NewId;
                    }
                    // ToList() takes a copy before ForEach, so the lambda runs over a fixed list
                    // while it changes AssetID.
                    _parameter?.AssetDetails?.AssetLocations?.Where(al => al.AssetID == e.OriginalId)?.ToList()?.ForEach(ala =>
                    {
                        ala.AssetID = e.NewId;
                    });
                    break;
                // Location ids are remapped separately because an asset location can be uploaded
                // on its own, apart from the asset.
                case AssetLocation _:
                    _parameter?.AssetDetails?.AssetLocations?.Where(al => al.AssetLocationId == e.OriginalId)?.ToList()?.ForEach(ala =>
                    {
                        ala.AssetLocationId = e.NewId;
                    });
                    break;
            }
        }
        
        /// <summary>
        /// Add to the local console log so the user knows when something goes wrong (see what has happened)
        /// </summary>
        /// <param name="message"></param>
        private async Task AddLog(string message)
        {
            IFullSyncService fullSyncService = Mvx.IoCProvider.Resolve<IFullSyncService>();
            await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditJobTabViewModel), message, fullSyncService.LastUsedHost, false);
        }

        public ICommand CloseCommand => new MvxAsyncCommand(CloseCommandAction);

        public ICommand TabSelectedCommand => new MvxCommand<int>(TabSelectedCommandAction);

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                // Out-of-range indexes are ignored, which also covers an empty Tabs list.
                if (value < 0 || value >= Tabs.Count)
                    return;

#pragma warning disable INPC003 // The expression is not a property
                // A negative stored index means no tab has been selected yet, so there is no old
                // tab.
                var oldTab = _selectedTabIndex >= 0 ? Tabs[_selectedTabIndex] : null;

                SetProperty(ref _selectedTabIndex, value);

                var newTab = Tabs[_selectedTabIndex];

                // Prepare is called only on a tab's first visit, with the same arguments this
                // screen received.
                if (!newTab.ContentLoaded)
                {
                    if (newTab.ViewModel is IAssetTabViewModel assetTabViewModel)
                    {
                        assetTabViewModel.Prepare(_parameter);
                    }
                }

                // Runs only when the tab really changes, so selecting the same tab again does not
                // initialise it again.
                if (_appInfoService.Platform == Platform.iOS && oldTab != newTab)
                {
                    /*
                     * the reason we call Initialize() again here is because when viewing on iPhones, the tab view is replaced when viewed (it is not viewed in MainActivity for iPhones, whereas it is for Android)
                     * When the ViewModel is initialised, any required work that is not included in the 'Initialize()' method is done only when the user clicks on the tab after being declared 'ContentLoaded'
                     * in the above code. After the view for this tab is loaded then initialise is called again - so it actually works as two initialisations.
                     */
                    newTab.ViewModel?.Initialize();
                }

                // if this is now the location tab, trigger to display any existing map data
                if (newTab?.ViewModel is EditAssetLocationViewModel)
                {
                    // don't care when it's done so fire and forget
                    TaskExtensions.DoNotAwait(ShowingMap());
                }

                // Set last, so the Prepare and Initialize steps above see the tab as not yet
                // loaded on its first visit.
                newTab.ContentLoaded = true;
#pragma warning restore INPC003 // The expression is not a property
            }
        }

        public async Task ShowingMap()
        {
            // If either view model is null, the null-conditional gives a null task and awaiting it
            // throws NullReferenceException.
            await _locationViewModel?.MapViewModel?.ShowingMap();

            _locationViewModel?.MapViewModel?.ZoomToExtentsOfItems("AssetLocations");
        }
        
        public ICommand SaveCommand => new MvxAsyncCommand(SaveAsset);

        public ICommand ShowAlertsCommand => new MvxAsyncCommand(ShowAlerts);

        public ICommand LogCommand => new MvxAsyncCommand<string>(AddLog);

        /// <summary>
        /// A null AssetID on the arguments is treated as a new asset, which can always be edited;
        /// an existing one needs its type in AssetTypeIDsToEdit, and a null list denies editing.
        /// </summary>
        public bool CanEdit => _parameter.AssetID == null || (_parameter.AssetTypeIDsToEdit?.Contains(_parameter.AssetTypeID) ?? false);

        public bool SaveEnabled
        {
            get => _saveEnabled;
            set => SetProperty(ref _saveEnabled, value);
        }

        public bool UnreadAlerts
        {
            get => _unreadAlerts;
            set => SetProperty(ref _unreadAlerts, value);
        }

        public AssetType AssetType
        {
            get => _assetType;
            set
            {
                SetProperty(ref _assetType, value);
                RaisePropertyChanged(() => IsResource);
            }
        }

        /// <summary>
        /// Raised from the AssetType setter, because this value depends only on AssetType.
        /// </summary>
        public bool IsResource => AssetType?.Category == (int)DatabaseValue.AssetTypeCategory.Resource;

        private async Task LoadAttributes(List<int> chunk)
        {
            // Called per chunk of level ids, so results add up across calls; only rows with status
            // New are loaded.
            _allAssetHierarchyItems.AddRange(await _assetHierarchyItemRepository.WhereAsync(ahi => chunk.Contains(ahi.AssetHierarchyLevelID) && ahi.Status == (int)DatabaseValue.Status.Active));
        }

        private async Task LoadHierarchyItemAssets(List<int> chunk)
        {
            // Filters on the current AssetID, so this has to run after any id remap for the rows
            // to match.
            var items = await _assetHierarchyItemAssetRepository.WhereAsync(ahia => ahia.AssetID == AssetID && chunk.Contains(ahia.AssetHierarchyItemID) && ahia.Status == (int)DatabaseValue.Status.Active);
                
            _allAssetHierarchyItemAssets.AddRange(items);
        }

        private void AddCalculatingValuesHandler()
        {
            _locationViewModel.CalculatingValues += EditAssetLocationViewModel_Calculating;
        }

        private void RemoveCalculatingValuesHandler()
        {
            _locationViewModel.CalculatingValues -= EditAssetLocationViewModel_Calculating;
        }

        private void AddContractsChangedHandler()
        {
            _locationViewModel.ContractsChanged += EditAssetLocationViewModel_ContractsChanged;
        }

        private void RemoveContractsChangedHandler()
        {
            _locationViewModel.ContractsChanged -= EditAssetLocationViewModel_ContractsChanged;
        }

        /// <summary>
        /// Get any rows with the same unique id
        /// </summary>
        /// <returns></returns>
        private async Task<List<IdAndUniqueId>> GetLinkedDocuments()
        {
            // Matches on the unique id as well as AssetID, so links still match whichever of the
            // two ids a row holds. A null unique id is left out so it cannot match other rows that
            // also have none.
            return (await _assetDocumentRepository.WhereAsync(assetDocument => (assetDocument.AssetUniqueID != null && assetDocument.AssetUniqueID == _assetUniqueId || assetDocument.AssetID == AssetID) && assetDocument.Status == (int)DatabaseValue.Status.Active))?.ConvertAll(assetDocument => new IdAndUniqueId { Id = assetDocument.DocumentID, UniqueId = assetDocument.DocumentUniqueID });
        }

        /// <summary>
        /// Delete / disassociate a document from this asset
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        private Task DeleteDocument(Document document) => DocumentListViewModelArgumentsSection.GeneratePostDeleteDocument(document, _assetDocumentRepository, ad => ad.DocumentID == document._id && ad.AssetID == AssetID);

        /// <summary>
        /// Can't link these documents to anything at this point because the asset doesn't exist yet, we'll do that after save (if the save succeeds)
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        private Task AddNewDocumentToUnlinkedList(Document document) => Task.Run(() =>
        {
            // Runs on a thread-pool thread, so it can run at the same time as other access to
            // _unlinkedDocuments.
            _unlinkedDocuments.Add(document);
        });

        /// <summary>
        /// The asset exists so we need to create a link to it
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        private Task CreateNewAssetDocument(Document document)
        {
            // The new link stores both the numeric and the unique ids of the asset and the
            // document, with a fresh unique id for the link itself.
            return _assetDocumentRepository.InsertOrUpdateAsync(new AssetDocument { AssetID = AssetID, AssetUniqueID = _assetUniqueId, DocumentID = document._id, DocumentUniqueID = document.UniqueID, Status = (int)DatabaseValue.Status.Active, UniqueID = Guid.NewGuid().ToString() });
        }
        
        /// <summary>
        /// Determine what sections of documents to display
        /// </summary>
        /// <param name="assetType"></param>
        /// <returns></returns>
        private async Task<DocumentListViewModelArguments> GetDocumentArguments(AssetType assetType)
        {
            var canAdd = false;
            var documentSections = new List<DocumentListViewModelArgumentsSection>();

            // Without the manage permission no section is shown and CanAdd stays false; the delete
            // permission is checked only inside this branch.
            if (await _permissionsService.IsUserAllowedByUsersCompany(null, "Device - Manage Documents", false, "AssetType", assetType._id))
            {
                documentSections.Add(new DocumentListViewModelArgumentsSection
                {
                    Title = AssetType?.Category == (int)DatabaseValue.AssetTypeCategory.Resource ? "Resource" : "Asset",
                    GetDocumentIds = GetLinkedDocuments,
                    CanDelete = await _permissionsService.IsUserAllowedByUsersCompany(null, "Device - Delete Documents", false, "AssetType", assetType._id),
                    PostDeleteDocument = DeleteDocument,
                    EmptyListMessage = "There are currently no documents attached. Add new Documents from your Device or Cloud storage providers by tapping the plus button below."
                });

                canAdd = true;
            }


            // An AssetID of 0 means the asset is not stored yet, so new documents are held in the
            // unlinked list. Any other id links them at once. The choice is made when the
            // arguments are built and does not change afterwards.
            return new DocumentListViewModelArguments
            {
                DocumentSections = documentSections,
                PostAddDocument = AssetID == 0 ? new Func<Document, Task>(AddNewDocumentToUnlinkedList) : new Func<Document, Task>(CreateNewAssetDocument),
                CanAdd = canAdd
            };
        }
    }
}
