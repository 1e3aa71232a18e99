/*
 * Builds the arguments for the document list of the current inspection group and handles Flic
 * button clicks that add co-pilot jobs. GetDocumentsParameter reads the contract and inspection
 * ids once and builds the load, delete and add callbacks around them. Documents added before the
 * inspection has an id are kept in _unlinkedDocuments. OnFlicMessage looks up the target
 * inspection in InspectionMapViewModel's list. If that inspection is running it calls
 * AddCoPilotJobAndPhotos directly; otherwise it defers that call to a ChangingStatusMessage
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NetTopologySuite.Geometries;
using MvvmCross.ViewModels;
using MvvmCross;
using NormeTix.Data;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.Inspections;
using NormeTix.Data.DataServices.Permissions;
using NormeTix.Data.Repository;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross.Commands;
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.Visibility;
using Task = System.Threading.Tasks.Task;

namespace NormeTix.ViewModels
{
	public partial class EditInspectionTabViewModel : MvxViewModel<EditInspectionTabViewModelArguments,EditInspectionTabViewModelResult>, IClosableViewModel
	{
		public async Task<DocumentListViewModelArguments> GetDocumentsParameter()
		{
			// Returns null when no contract or inspection type is chosen, or when both lists exist
			// and are empty; if either list is null, ?.Any() yields null rather than false, so the
			// check passes.
			if (EditInspectionGroupViewModel.SelectedContract == null || EditInspectionGroupViewModel.SelectedInspectionType == null
				|| (EditInspectionGroupViewModel.Inspections?.Any() == false && EditInspectionGroupViewModel.InspectionHeaders?.Any() == false))
			{
				return null;
			}

			var contractId = EditInspectionGroupViewModel?.SelectedContract?._id ?? 0;
			// Gives 0 when there are no inspections and null when the first entry has no
			// Inspection; OnDocumentAdded treats both values as an unsaved inspection.
			var inspectionId = EditInspectionGroupViewModel?.Inspections?.Any() == true
				? EditInspectionGroupViewModel.Inspections[0].Inspection?._id
				: 0;
			// A route with _id 0 counts the same as no route.
			var noRouteSelected = EditInspectionGroupViewModel?.SelectedRoute == null || EditInspectionGroupViewModel?.SelectedRoute?._id == 0;
			var canAdd = false;
			var result = new List<DocumentListViewModelArgumentsSection>();

			// The contract section is shown only with the view permission; its delete right is
			// checked separately and editing is always off.
			if (await _permissionsService.IsUserAllowedByUsersCompany("Contract Administration", "Device - View Documents", false, null, null))
			{
				result.Add(new DocumentListViewModelArgumentsSection
				{
					Title = _termService.GetTerminology(TerminologyKey.Contract),
					GetDocumentIds = () => GetContractDocumentIds(contractId),
					CanDelete = await _permissionsService.IsUserAllowedByUsersCompany("Contract Administration", "Device - Delete Documents", false, null, null),
					PostDeleteDocument = document => OnContractDocumentDeleted(document),
					CanEdit = false
				});
			}

			// The ACL item and source table scope every permission check for the inspection
			// section.
			var aclInfo = GetAclItemAndSource(EditInspectionGroupViewModel.SelectedInspectionType);

			// The inspection section and the add button both depend on there being no route and on
			// the manage permission.
			if (noRouteSelected && await _permissionsService.IsUserAllowedByUsersCompany(aclInfo.AclItem, "Device - Manage Documents", false, aclInfo.SourceTableName, aclInfo.SourceTableId))
			{
				// Sections already in the list, at most the contract section, become copyable
				// because there is now an inspection section to copy into.
				result.ForEach(section => section.CanCopy = true);

				// With a contract section present, the empty-list text ends with the duplicate
				// hint; otherwise nothing is appended.
				var duplicateMessage = result.Count > 0 ? ", or duplicate Contract Documents from the list above" : "";

				// Category 1 uses the surveillance term, and categories 2 and 3 use the type name.
				// Any other category falls back to the asset type, so an asset type "Bridge" gives
				// "Bridge Inspection", or plain "Inspection" when there is no name.
				result.Add(new DocumentListViewModelArgumentsSection
				{
					Title = EditInspectionGroupViewModel.SelectedInspectionType?.Category == 1
						? Mvx.IoCProvider.Resolve<ITerminologyService>().GetTerminology(TerminologyKey.Surveillance)
						: EditInspectionGroupViewModel.SelectedInspectionType?.Category == 2 || EditInspectionGroupViewModel.SelectedInspectionType?.Category == 3
							? EditInspectionGroupViewModel.SelectedInspectionType.Name
							: EditInspectionGroupViewModel?.AssetType?.Name != null
								? $"{EditInspectionGroupViewModel?.AssetType?.Name} Inspection"
								: "Inspection",
					GetDocumentIds = () => GetInspectionDocumentIds(inspectionId),
					CanDelete = await _permissionsService.IsUserAllowedByUsersCompany(aclInfo.AclItem, "Device - Delete Documents", false, aclInfo.SourceTableName, aclInfo.SourceTableId),
					PostDeleteDocument = document => OnInspectionDocumentDeleted(document, inspectionId),
					EmptyListMessage = $"There are currently no documents attached. Add new Documents from your Device or Cloud storage providers by tapping the plus button below{duplicateMessage}."
				});

				canAdd = true;
			}

			// PostAddDocument is always set, but CanAdd stays false unless the inspection section
			// was added.
			return new DocumentListViewModelArguments
			{
				DocumentSections = result,
				PostAddDocument = document => OnDocumentAdded(document, contractId, inspectionId),
				CanAdd = canAdd
			};
		}

		private async Task<List<IdAndUniqueId>> GetContractDocumentIds(int contractId)
		{
			// Only active links are returned, and only Id is filled; inspection documents also
			// carry UniqueId.
			return (await _contractDocumentRepository.WhereAsync(contractDoc => contractDoc.ContractID == contractId && contractDoc.Status == (int)DatabaseValue.Status.Active))
				?.ConvertAll(contractDoc => new IdAndUniqueId { Id = contractDoc.DocumentID });
		}

		private Task OnContractDocumentDeleted(Document document)
		{
			// The contract id is read again when the delete happens, not taken from
			// GetDocumentsParameter.
			var contractId = EditInspectionGroupViewModel?.SelectedContract?._id ?? 0;
			return DocumentListViewModelArgumentsSection.GeneratePostDeleteDocument<ContractDocument>(document, _contractDocumentRepository, cd => cd.DocumentID == document._id && cd.ContractID == contractId);
		}

		private async Task<List<IdAndUniqueId>> GetInspectionDocumentIds(int? inspectionId)
		{
			return (await _inspectionDocumentRepository.WhereAsync(inspectionDoc => inspectionDoc.InspectionID == inspectionId && inspectionDoc.Status == (int)DatabaseValue.Status.Active))
				?.ConvertAll(inspectionDoc => new IdAndUniqueId { Id = inspectionDoc.DocumentID, UniqueId = inspectionDoc.DocumentUniqueID });
		}

		private Task OnInspectionDocumentDeleted(Document document, int? inspectionId)
		{
			return DocumentListViewModelArgumentsSection.GeneratePostDeleteDocument<InspectionDocument>(document, _inspectionDocumentRepository, id => id.DocumentID == document._id && id.InspectionID == inspectionId);
		}

		/// <summary>
		/// An inspection not saved yet (no id) holds the document until SaveNewDocuments links it.
		/// </summary>
		private async Task OnDocumentAdded(Document document, int contractId, int? inspectionId)
		{
			// Both null and 0 come from an inspection without a stored id, as set up in
			// GetDocumentsParameter.
			if (inspectionId == null || inspectionId == 0)
			{
				_unlinkedDocuments.Add(document);
				return;
			}

			// The link row uses the current first inspection's id and UniqueID rather than the
			// inspectionId argument. It is inserted as active with a new GUID UniqueID.
			await _inspectionDocumentRepository.InsertOrUpdateAsync(new InspectionDocument
			{
				InspectionID = EditInspectionGroupViewModel.Inspections[0].Inspection._id,
				InspectionUniqueID = EditInspectionGroupViewModel.Inspections[0].Inspection.UniqueID,
				DocumentID = document._id,
				DocumentUniqueID = document.UniqueID,
				Status = (int)DatabaseValue.Status.Active,
				UniqueID = Guid.NewGuid().ToString()
			});
		}

		private async Task<int?> GetNearestChainage(string inspectionUniqueId, MvxCoordinates coordinates)
		{
			// Stays null when coordinates are missing or no asset location lies near the point.
			int? chainage = null;

			if (coordinates?.Longitude != null && coordinates?.Latitude != null)
			{
				// NetTopologySuite points take x then y, so longitude comes first.
				var point = new NetTopologySuite.Geometries.Point(coordinates.Longitude, coordinates.Latitude);
				var inspection = await _inspectionService.Repository.FindAsync(i => i.UniqueID == inspectionUniqueId);
				// Searches the inspection's asset locations intersecting a radius of 50 around the
				// point, ordered relative to the point, and takes the first.
				var assetLocation = (await _assetLocationService.GetAssetLocations(new AssetLocationFilter
				{
					AssetID = inspection.AssetID,
					Intersects = new SpatialFilter(point, 50),
					OrderByRelativeTo = point
				}, false)).FirstOrDefault();

				if (assetLocation != null)
				{
					chainage = await _assetLocationService.GetChainageForPoint(assetLocation._id, point, null);
				}
			}

			return chainage;
		}

		public async Task OnFlicMessage(FlicMessage message, bool fromOnScreenButton)
		{
			try
			{
				// Records a crash-report breadcrumb before any filtering, so ignored messages are
				// traced too.
				_crashReportingService.RecordAction($"{"EditInspectionViewModel"} - {"OnFlicMessage"} - {message?.FlicMessageType}", new List<string>{
					"InspectionMapViewModel",
					nameof(OnFlicMessage)
				});

				// Only button clicks are acted on, and only when co-pilot is allowed.
				if (_allowCoPilot != true || message.FlicMessageType != FlicMessage.MessageType.ButtonClicked)
				{
					return;
				}

				// A click during voice recording only stops the recording and adds no job.
				if (_isVoiceRecording == true)
				{
					_quickJobService.StopRecording();
					await _logService.AddLog(LogLevel.Debug, "EditInspectionViewModel", "Flic button was clicked, voice recording was already happening, so recording stopped.", LogKeyList);

					return;
				}

				await _logService.AddLog(LogLevel.Debug, "EditInspectionViewModel", "OnFlicMessage button clicked", LogKeyList);

				var inspectionForJobsId = InspectionMapViewModel.InspectionForJobs?._id;
				// Prefers InspectionForJobs and falls back to the running inspection; in the
				// fallback case inspectionForJobsId is null.
				var inspectionUniqueID = (InspectionMapViewModel.InspectionForJobs ?? GetRunningInspection())?.UniqueID;

				if (InspectionMapViewModel.InspectionViewModelList == null || inspectionUniqueID == null)
				{
					return;
				}

				var inspectionViewModel = InspectionMapViewModel.InspectionViewModelList.Find(item => item.InspectionUniqueID == inspectionUniqueID);

				// Gives up when an inspection type must be chosen but isn't, when no view model
				// matches, or when the inspection is already completed.
				if ((EditInspectionGroupViewModel.InspectionTypeVisible && EditInspectionGroupViewModel?.SelectedInspectionType == null)
					|| inspectionViewModel == null
					|| inspectionViewModel.InspectionStatus == InspectionStatus.Completed)
				{
					return;
				}

				// A non-running inspection is first started through a ChangingStatusMessage, and
				// the job is added in AfterStatusChange once the status has changed.
				if (inspectionViewModel.InspectionStatus != InspectionStatus.Running)
				{
					_messenger.Publish(new ChangingStatusMessage(this)
					{
						AfterStatusChange = async () =>
						{
							await AddCoPilotJobAndPhotos(inspectionUniqueID, fromOnScreenButton);
						},
						InspectionIDToStart = inspectionForJobsId,
						InspectionUniqueIDToStart = inspectionUniqueID
					});
				}
				else
				{
					await AddCoPilotJobAndPhotos(inspectionUniqueID, fromOnScreenButton);
				}
			}
			catch (Exception ex)
			{
				// Any exception is logged as critical both locally and to the server, with the
				// InspectionForJobs ids, and is not rethrown.
				await _logService.AddServerAndLocalLog(LogLevel.Critical, nameof(EditInspectionTabViewModel), $"{nameof(OnFlicMessage)}, InspectionForJobs {InspectionMapViewModel.InspectionForJobs?._id} / {InspectionMapViewModel.InspectionForJobs?.UniqueID}", ex, _fullSyncService.LastUsedHost);
			}
		}
	}
}
