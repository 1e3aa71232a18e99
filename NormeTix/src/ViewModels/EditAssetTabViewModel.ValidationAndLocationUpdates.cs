/*
 * Builds editable attribute lists for an asset from its type's active definitions, filling in
 * values when an existing asset is given. Before saving, checks the edited asset in a fixed order:
 * general tab, then attribute groups, then location, then disposal details. On the first problem
 * it switches to the offending tab and asks that tab's view model to show the message. Also
 * handles closing, alerts, notification and sync messages, builds hierarchy path strings, and
 * trims contract road geometry to new end points. Inherited child asset locations are rewritten
 * with direct SQL updates. Most methods read and write the shared _parameter, Tabs and
 * SelectedTabIndex state.
 */
using Acr.UserDialogs;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.Companies;
using NormeTix.Data.DataServices.ContractRoads;
using NormeTix.Data.DataServices.Sync;
using NormeTix.Data.Repository;
using NormeTix.Extensions;
using NormeTix.Extras;
using NormeTix.LocalModels;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using AutoMapper;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Point = NetTopologySuite.Geometries.Point;
using Plugin.DeviceInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.ViewModels
{
	public partial class EditAssetTabViewModel : MvxViewModel<EditAssetViewArguments, EditAssetViewResult>, IClosableViewModel
	{
		#region Private Methods

		/// <summary>
		/// Get the attributes for an asset type ID
		/// </summary>
		/// <param name="fullAsset">Optional full asset, which used the AssetDefinition to extract the correct field</param>
		/// <returns>List of AssetAttributes</returns>
		private async Task<List<Models.Composite.AssetAttribute>> GetAttributes(Models.Asset fullAsset, int assetTypeID, bool coreFields)
		{
			// Get all of the definitions in order
			var assetDefinitions = (await _assetDefinitionRepository.WhereAsync(ad =>
				ad.AssetTypeID == assetTypeID && ad.Status == (int)DatabaseValue.Status.Active &&
				((coreFields && ad.SortOrder == -1) || (!coreFields && ad.SortOrder != -1 && ad.Display == true && (ad.FieldCompanyID == null || ad.FieldCompanyID == App.CompanyID))))).OrderBy(ad => ad.SortOrder);

			// Get all the asset reference items
			int assetID = fullAsset?._id ?? default(int);
			// When no asset is given, assetID falls back to 0 and that ID is used in the query.
			// These reference items are only read for multi-select fields below.
			var referenceItems = await _assetReferenceItemRepository.WhereAsync(ari => ari.AssetID == assetID && ari.Status == (int)DatabaseValue.Status.Active);

			// Build the list from assetDefinitons
			var attributes = new List<Models.Composite.AssetAttribute>();
			// Definitions are already filtered and ordered by SortOrder. Core fields are the ones
			// with SortOrder -1. Non-core fields must have Display set and either no company or
			// the current App.CompanyID. The output list keeps that same order.
			foreach (var assetDefinition in assetDefinitions)
			{
				var attribute = new Models.Composite.AssetAttribute
				{
					DisplayName = assetDefinition.DisplayName,
					FieldType = (DatabaseValue.DefinitionFieldType)assetDefinition.FieldType,
					ReferenceID = assetDefinition.ReferenceID,
					Required = assetDefinition.Required,
					Display = assetDefinition.Display,
					AssetDefinitionID = assetDefinition._id,
					FieldName = assetDefinition.FieldName,
					Format = assetDefinition.Format,
					ParentAssetDefinitionID = assetDefinition.ParentID,
					SortOrder = assetDefinition.SortOrder
				};

				// See if this is an existing asset and we are giving back the target value for each asset type
				if (fullAsset != null)
				{
					// Values are only filled for an existing asset; for a new asset every
					// attribute keeps empty values. Field types not listed here, such as group
					// headers, get no value at all.
					switch (attribute.FieldType)
					{
						case DatabaseValue.DefinitionFieldType.String:
							attribute.TextValue = fullAsset.GetValueForField<string>(assetDefinition.FieldName);
							break;
						case DatabaseValue.DefinitionFieldType.Number:
							attribute.NumberValue = fullAsset.GetValueForField<decimal?>(assetDefinition.FieldName);
							break;
						case DatabaseValue.DefinitionFieldType.Bit:
							attribute.BitValue = fullAsset.GetValueForField<bool?>(assetDefinition.FieldName);
							break;
						case DatabaseValue.DefinitionFieldType.Datetime:
							// Datetime values are read from the asset as a nullable long, not as a
							// DateTime.
							attribute.DateValue = fullAsset.GetValueForField<long?>(assetDefinition.FieldName);
							break;
						case DatabaseValue.DefinitionFieldType.SingleSelectDropDown:
							attribute.ReferenceItemID = fullAsset.GetValueForField<int?>(assetDefinition.FieldName);
							break;
						case DatabaseValue.DefinitionFieldType.MultiSelectDropDown:
							// Multi-select values are not stored on the asset field itself. They
							// are collected from the active reference item rows that belong to
							// this definition.
							attribute.ReferenceItemIDs =
								referenceItems
								.Where(ari =>
									ari.AssetDefinitionID == assetDefinition._id)
								.Select(ari => ari.ReferenceItemID)
								.ToList();
							break;
					}
				}

				// Every definition is added, whether or not a value was found.
				attributes.Add(attribute);
			}

			return attributes;
		}

		private void TabSelectedCommandAction(int index)
		{
			// Records a breadcrumb for crash reporting, including the newly selected tab index.
			_crashReportingService.RecordAction($"{nameof(EditAssetTabViewModel)} - {nameof(TabSelectedCommandAction)} - {index}", nameof(EditAssetTabViewModel));

			SelectedTabIndex = index;
		}

		// Commands
		public async Task ShowAlerts()
		{
			_crashReportingService.RecordAction($"{nameof(EditAssetTabViewModel)} - {nameof(ShowAlerts)}", nameof(EditAssetTabViewModel));
			// The navigation is awaited, so UnreadAlerts is only refreshed and AlertsUpdated only
			// raised after the alerts screen returns.
			await _navigationService.Navigate<AlertActivityViewModel, AlertViewModelArguments, AlertViewModelResult>(new AlertViewModelArguments());
			await RaisePropertyChanged(() => UnreadAlerts);
			AlertsUpdated?.Invoke(this, new EventArgs());
		}
		private void OnNotificationMessage(NotificationMessage message)
		{
			_crashReportingService.RecordAction($"{nameof(EditAssetTabViewModel)} - {nameof(OnNotificationMessage)} - {message?.NotificationMessageType}", new List<string> { nameof(EditAssetTabViewModel), nameof(OnNotificationMessage) });
			if (message.NotificationMessageType == NotificationMessage.MessageType.NotificationCountUpdated)
			{
				// Only count-update messages matter here; any positive count marks alerts as
				// unread.
				UnreadAlerts = message.NotificationCount > 0;
				AlertsUpdated?.Invoke(this, new EventArgs());
			}
		}

		public async Task CloseCommandAction()
		{
			_crashReportingService.RecordAction($"{nameof(EditAssetTabViewModel)} - {nameof(CloseCommandAction)} - changed {_parameter?.Changed}", nameof(EditAssetTabViewModel));
			// The confirmation is only shown when the parameter reports changes. When _parameter
			// is null or unchanged, the close goes straight through.
			if (_parameter?.Changed != true ||
				await _userDialogService.ConfirmAsync("Any changes you have made will be lost, are you sure you want to leave?", "Are you sure?"))
			{
				// Cleanup runs before the close: the map, registered handlers and document list
				// are released first. The result reports _saved, not whether edits were made.
				_locationViewModel?.MapViewModel?.CleanupOnClose();
				_handlers.ForEach(h => h.RemoveHandler());
				_documentListViewModel?.ClearForClosing();

				await _navigationService.Close(this, new EditAssetViewResult { Changed = _saved });
			}
		}

		/// <summary>
		/// Returns false at the first failing check after showing it on the right tab, so only one
		/// message is shown at a time. Each tab index stays -1 if that kind of tab is not present.
		/// </summary>
		private async Task<bool> ValidateAsset()
		{
			// Get any indexes we will need for errors
			int tabIndex = -1, attributeTabIndex = -1, locationTabIndex = -1;
			EditAssetGeneralViewModel generalTabViewModel = null;
			foreach (var tab in Tabs)
			{
				if (tab.ViewModel is EditAssetGeneralViewModel gtvm)
				{
					tabIndex = Tabs.IndexOf(tab);
					generalTabViewModel = gtvm;
				}
				if (tab.ViewModel is EditAssetAttributeViewModel)
				{
					attributeTabIndex = Tabs.IndexOf(tab);
				}
				if (tab.ViewModel is EditAssetLocationViewModel)
				{
					locationTabIndex = Tabs.IndexOf(tab);
				}
			}

			// If we don't have a parent asset they must select a classification (skip for linear assets)
			if (_parameter.ParentAssetTypeID == null && _parameter.AssetDetails.SpatialType != DatabaseValue.AssetTypeSpatialType.Linear && _parameter.AssetDetails.ClassificationID == null &&
				generalTabViewModel?.ClassificationDefinitionVisible == true)
			{
				// Classification is required only for top-level, non-linear assets whose general
				// tab shows the classification field.
				ShowValidationOnTab(tabIndex, (int)EditAssetGeneralViewModel.Field.Classification, "Please select a classification");
				return false;
			}

			// Check the stage
			if (_parameter.AssetDetails.Stage == null && generalTabViewModel?.StageDefinitionVisible == true)
			{
				// Stage is required only when the general tab shows the stage field.
				ShowValidationOnTab(tabIndex, (int)EditAssetGeneralViewModel.Field.Stage, "Please select a stage");
				return false;
			}

			// Check condition date if condition is supplied
			if (_parameter.AssetDetails.AssetConditionID != null && _parameter.AssetDetails.ConditionDate == null && generalTabViewModel?.ConditionDateDefinitionVisible == true)
			{
				// A condition date is required once a condition is chosen and the date field is
				// visible.
				ShowValidationOnTab(tabIndex, (int)EditAssetGeneralViewModel.Field.ConditionDate, "Please enter a condition date");
				return false;
			}

			// Get the groups
			var groups =
				_parameter.AssetDetails.AssetAttributes
				.Where(aa => aa.FieldType == DatabaseValue.DefinitionFieldType.GroupHeader)
				.Where(aa => aa.ParentAssetDefinitionID == null)
				.OrderBy(aa => aa.SortOrder)
				.ToList();
			// If there are attributes and no groups, create a pseudo group
			if (_parameter.AssetDetails.AssetAttributes
				.Where(aa => aa.FieldType != DatabaseValue.DefinitionFieldType.GroupHeader)
				.Where(aa => aa.ParentAssetDefinitionID == null)
				.OrderBy(aa => aa.SortOrder)
				.ToList().Any())
			{
				// Attributes with no parent group get a pseudo "Attributes" header at position 0.
				// Its AssetDefinitionID is left at 0, which the loop below maps back to a null
				// parent. All real group indexes shift up by one when it is added.
				groups.Insert(0,
					new AssetAttribute
					{
						FieldType = DatabaseValue.DefinitionFieldType.GroupHeader,
						DisplayName = "Attributes"
					});
			}

			// Loop through each group in order and check each attribute
			foreach (var groupHeader in groups)
			{
				// For the pseudo group (ID 0), the filter matches attributes whose
				// ParentAssetDefinitionID is null. For a real group with ID 12, it matches
				// attributes whose parent is 12. Group headers themselves are excluded.
				var attributes =
					_parameter.AssetDetails.AssetAttributes
					.Where(aa =>
						aa.ParentAssetDefinitionID == (groupHeader.AssetDefinitionID == default(int) ? default(int?) : groupHeader.AssetDefinitionID) &&
						aa.FieldType != DatabaseValue.DefinitionFieldType.GroupHeader)
					.OrderBy(aa => aa.SortOrder)
					.ToList();
				foreach (var assetAttribute in attributes)
				{
					// Only check if required
					if (assetAttribute.Required && Tabs[attributeTabIndex].ViewModel is EditAssetAttributeViewModel)
					{
						// Get the group index and attribute index
						int groupIndex = groups.IndexOf(groupHeader);
						// groupIndex and attributeIndex are positions in the ordered lists built
						// here. They are passed on so the attribute tab can find the control.
						int attributeIndex = attributes.IndexOf(assetAttribute);

						switch (assetAttribute.FieldType)
						{
							case DatabaseValue.DefinitionFieldType.String:
								if (string.IsNullOrWhiteSpace(assetAttribute.TextValue))
								{
									ShowValidationOnTab(attributeTabIndex, attributeIndex, "Please enter a value for " + assetAttribute.DisplayName, groupIndex);
									return false;
								}
								break;
							case DatabaseValue.DefinitionFieldType.Number:
								if (assetAttribute.NumberValue == null)
								{
									ShowValidationOnTab(attributeTabIndex, attributeIndex, "Please enter a value for " + assetAttribute.DisplayName, groupIndex);
									return false;
								}
								break;
							// A required Bit field fails unless it is exactly true, so an unticked
							// (false) value counts as missing.
							case DatabaseValue.DefinitionFieldType.Bit:
								if (assetAttribute.BitValue != true)
								{
									ShowValidationOnTab(attributeTabIndex, attributeIndex, "Please enter a value for " + assetAttribute.DisplayName, groupIndex);
									return false;
								}
								break;
							case DatabaseValue.DefinitionFieldType.Datetime:
								if (assetAttribute.DateValue == null)
								{
									ShowValidationOnTab(attributeTabIndex, attributeIndex, "Please enter a value for " + assetAttribute.DisplayName, groupIndex);
									return false;
								}
								break;
							case DatabaseValue.DefinitionFieldType.SingleSelectDropDown:
								if (assetAttribute.ReferenceItemID == null)
								{
									ShowValidationOnTab(attributeTabIndex, attributeIndex, "Please select a " + assetAttribute.DisplayName, groupIndex);
									return false;
								}
								break;
							case DatabaseValue.DefinitionFieldType.MultiSelectDropDown:
								// A multi-select passes only with at least one selected reference
								// item ID.
								if (assetAttribute.ReferenceItemIDs == null || assetAttribute.ReferenceItemIDs.Count == 0)
								{
									ShowValidationOnTab(attributeTabIndex, attributeIndex, "Please select at least 1 " + assetAttribute.DisplayName, groupIndex);
									return false;
								}
								break;
						}
					}
				}
			}

			// Location tab
			if (_parameter.AssetDetails.SpatialType != DatabaseValue.AssetTypeSpatialType.Inherited &&
				_parameter.AssetDetails.SpatialType != DatabaseValue.AssetTypeSpatialType.None)
			{
				// Get the contract name from terms
				var contractName = _termService.GetTerminology(TerminologyKey.Contract);

				// If the contract ID is null, show a validation prompt
				if (_parameter.SelectedContractIDs == null || _parameter.SelectedContractIDs.Count == 0)
				{
					// Location checks apply only to spatial types other than Inherited and None.
					// At least one contract must be selected, and the contract wording comes from
					// the terminology service.
					ShowValidationOnTab(locationTabIndex, (int)EditAssetLocationViewModel.Field.Contracts, $"Please select at least 1 {contractName}");
					return false;
				}
				// Check details for child
				if (_parameter.ParentAssetTypeID != null)
				{
					if (_parameter.AssetDetails.ParentAssetID == null)
					{
						// A child asset must have its parent chosen. The parent type name is
						// lower-cased for the message.
						ShowValidationOnTab(locationTabIndex, (int)EditAssetLocationViewModel.Field.ParentAsset, $"Please select the parent {_parameter.ParentAssetType.Name.ToLower()}");
						return false;
					}
					if (_parameter.AssetDetails.Direction == null && _parameter.AssetDetails.ParentSpatialType == DatabaseValue.AssetTypeSpatialType.Linear)
					{
						// Direction is only required when the parent asset is linear.
						ShowValidationOnTab(locationTabIndex, (int)EditAssetLocationViewModel.Field.Direction, "Please select the direction");
						return false;
					}
				}

				// Check the location tab
				if (Tabs[locationTabIndex].ViewModel is EditAssetLocationViewModel locationViewModel)
				{
					// If there is no location set and point type
					if (!locationViewModel.HasLocation && locationViewModel.AssetType.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Point)
					{
						// Point assets always need a location set on the location tab.
						ShowValidationOnTab(locationTabIndex, (int)EditAssetLocationViewModel.Field.Location, "Please complete the location details. If drawing a shape, be sure to press the complete button once you are finished.");
						return false;
					}
					// If there is no location set and no asset locations or point type
					if (!locationViewModel.HasLocation && (_parameter.AssetDetails.AssetLocations == null || _parameter.AssetDetails.AssetLocations.Count == 0 ||
						locationViewModel.AssetType.SpatialType == (int)DatabaseValue.AssetTypeSpatialType.Point))
					{
						// Other shapes pass without a current location only if the asset already
						// has stored asset locations.
						ShowValidationOnTab(locationTabIndex, (int)EditAssetLocationViewModel.Field.Location, "Please complete the location details");
						return false;
					}

					// Check chainage from and to
					if (_parameter.AssetDetails.SpatialType == DatabaseValue.AssetTypeSpatialType.Linear &&
						locationViewModel.ChainageFrom > locationViewModel.ChainageTo)
					{
						// For linear assets, equal chainages pass; only From greater than To is
						// rejected.
						ShowValidationOnTab(locationTabIndex, (int)EditAssetLocationViewModel.Field.Location, "Chainage From must be less than Chainage To");
						return false;
					}
				}
			}

			// If disposed stage, check disposal date and cost
			if (_parameter.AssetDetails.Stage == (int)DatabaseValue.AssetStage.Disposed)
			{
				// Missing disposal date or cost for a disposed asset does not block saving. For
				// example, with both missing, the user is asked about "Disposal Date or Disposal
				// Cost", and their Yes/No answer becomes the result.
				var warnings = new List<string>();
				if (_parameter.AssetDetails.DisposalDate == null)
					warnings.Add("Disposal Date");
				if (_parameter.AssetDetails.DisposalCost == null)
					warnings.Add("Disposal Cost");

				if (warnings.Count > 0)
				{
					return await _userDialogService.ConfirmAsync("You have not entered " + string.Join(" or ", warnings) + " do you want to continue saving?", null, "Yes", "No");
				}
			}

			return true;
		}

		/// <summary>
		/// Switches tabs only when the target differs from the current one, raising TabIndexChanged
		/// with the previous index. The view then gets 100 ms instead of 10 ms before showing the
		/// message. groupIndex is only used by the attribute tab.
		/// </summary>
		private void ShowValidationOnTab(int tabIndex, int field, string message, int groupIndex = 0)
		{
			// Set the tab index
			bool wasPreviousTab = false;
			if (tabIndex >= 0 && SelectedTabIndex != tabIndex)
			{
				var args = new TabIndexChangedEventArgs { PreviousIndex = SelectedTabIndex, TabIndex = tabIndex };
				wasPreviousTab = SelectedTabIndex != tabIndex;

				SelectedTabIndex = tabIndex;
				TabIndexChanged?.Invoke(this, args);
			}

			// Give 100ms break if we needed to switch tabs first, but only 10ms if we are on the same tab
			var delay = wasPreviousTab ? 100 : 10;

			// Cast each viewmodel 
			if (Tabs[tabIndex].ViewModel is EditAssetGeneralViewModel generalViewModel)
			{
				// The first view model type that matches handles the message, and the method
				// returns.
				generalViewModel.ShowValidation((EditAssetGeneralViewModel.Field)field, message, delay);
				return;
			}
			if (Tabs[tabIndex].ViewModel is EditAssetAttributeViewModel attributeViewModel)
			{
				attributeViewModel.ShowValidation(groupIndex, field, message, delay);
				return;
			}
			if (Tabs[tabIndex].ViewModel is EditAssetLocationViewModel locationViewModel)
			{
				locationViewModel.ShowValidation((EditAssetLocationViewModel.Field)field, message, delay);
			}
		}

		// Event handlers
		private void EditAssetLocationViewModel_Calculating(object sender, EditAssetLocationCalculatingEventArgs e)
		{
			// Keeps SaveEnabled as the opposite of Calculating. When a calculation starts (true)
			// while saving is enabled, saving is turned off; when it ends (false) while disabled,
			// saving is turned back on. Otherwise nothing changes.
			if (SaveEnabled == e.Calculating)
			{
				SaveEnabled = !SaveEnabled;
			}
		}
		private async Task ReselectLocationTab()
		{
			// Update the tabs in case they have been removed by multiple contracts
			await UpdateTabs(_parameter.SelectedContractIDs);

			// Reselect the location tab without an animation (will change index)
			var locationTabIndex = Tabs.ToList().FindIndex(t => t.ViewModel == _locationViewModel);
			if (locationTabIndex >= 0)
			{
				// DoNotAnimate is set so the view jumps straight to the location tab.
				var args = new TabIndexChangedEventArgs { PreviousIndex = SelectedTabIndex, TabIndex = locationTabIndex, DoNotAnimate = true };

				SelectedTabIndex = locationTabIndex;
				TabIndexChanged?.Invoke(this, args);
			}
		}
		private void EditAssetLocationViewModel_ContractsChanged(object sender, EventArgs e)
		{
			// Event handlers return void, so the reselect task is started without being awaited.
			TaskExtensions.DoNotAwait(ReselectLocationTab());
		}

		public async Task<string> GetHierarchyPathValue(int? assetID, string hierachyPath)
		{
			// Walks up the parent chain, putting each asset's type ID at the front of the path.
			// For example, a child of type 7 under a root of type 3 whose class is 2, called with
			// an empty path, gives "7-", then "3-7-", then "C2-3-7-".
			var asset = await _assetService.Repository.FindAsync(assetID);

			if (asset != null)
			{
				hierachyPath = $"{asset.AssetTypeID}-{hierachyPath}";

				//If we have a parent go up a level otherwize return what we have
				if (asset.ParentAssetID != null)
				{
					return await GetHierarchyPathValue(asset.ParentAssetID, hierachyPath);
				}
				else
				{
					var assetType = await _assetTypeService.Repository.FindAsync(asset.AssetTypeID);

					if (assetType.AssetClassID != null)
					{
						return $"C{assetType.AssetClassID}-{hierachyPath}";
					}
					else
					{
						// The result is null if any asset in the chain is missing, or if the root
						// asset's type has no asset class.
						return null;
					}
				}
			}
			return null;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Recalculate the start and end of the contract road element line
		/// </summary>
		private async Task<string> RecalculateContractRoadLocation(ContractRoadWithWkb contractRoad, List<AssetLocationAsset> assetLocations, DatabaseValue.Carriageway carriageway, Point startPoint, Point endPoint)
		{
			// Returns null when either point is missing, when the chosen carriageway has no
			// geometry, or when that geometry is not a line.
			if (startPoint == null || endPoint == null)
				return null;

			var reader = new WKBReader();
			var writer = new WKBWriter();

			// Check if we have data for the route
			if ((carriageway == DatabaseValue.Carriageway.Forward && contractRoad.ForwardLocationWkb != null) ||
				(carriageway == DatabaseValue.Carriageway.Reverse && contractRoad.ReverseLocationWkb != null))
			{
				// Get the data from either forward or reverse
				var wkb = carriageway == DatabaseValue.Carriageway.Forward ? contractRoad.ForwardLocationWkb : contractRoad.ReverseLocationWkb;
				var wkt = reader.Read(wkb);

				LineString lineString = null;
				if (wkt is MultiLineString multi)
				{
					// For a multi-line geometry, only its first line is used.
					lineString = multi.Geometries[0] as LineString;
				}
				else if (wkt is LineString single)
				{
					lineString = single;
				}

				if (lineString == null)
					return null;

				// Match this data against our location data
				var recalculatedLinestring = await _assetLocationService.TrimLineBetweenPoints(lineString, startPoint, endPoint);

				// Calculate the new chainages that we will be persisting
				var newMultiline = new MultiLineString(new[] { recalculatedLinestring });
				// The trimmed line is wrapped in a MultiLineString, and that multi-line form is
				// what gets written back as WKB.
				var recalculatedWKB = writer.Write(newMultiline);

				// Check the LRS for the new chainages
				var assetLocation = assetLocations[0];
				// Chainages are measured along the first asset location's line at the trimmed
				// line's end points. A null measurement becomes 0.
				var lineChainageFrom = (await _assetLocationService.GetMetresForPointOnLineString(reader.Read(assetLocation.LocationWkb) as LineString, recalculatedLinestring.StartPoint, null)).GetValueOrDefault();
				var lineChainageTo = (await _assetLocationService.GetMetresForPointOnLineString(reader.Read(assetLocation.LocationWkb) as LineString, recalculatedLinestring.EndPoint, null)).GetValueOrDefault();

				// Some assets are given a start and end on the same metre, so make them 1X
				if (lineChainageFrom == lineChainageTo)
				{
					// Check for 0 metre
					if (lineChainageFrom <= 0)
					{
						// Equal chainages are spread to one metre apart: 0 and 0 become 0 to 1,
						// and 25 and 25 become 24 to 25.
						lineChainageTo = 1;
					}
					else
					{
						lineChainageFrom = lineChainageTo - 1;
					}
				}

				// Save data
				if (carriageway == DatabaseValue.Carriageway.Forward)
				{
					// These writes change the passed contractRoad object in place, alongside the
					// returned WKT.
					contractRoad.ForwardLocationWkb = recalculatedWKB;
					contractRoad.ChainageFromForward = lineChainageFrom;
					contractRoad.ChainageToForward = lineChainageTo;
				}
				else
				{
					contractRoad.ReverseLocationWkb = recalculatedWKB;
					// On the reverse carriageway the values are stored swapped: the measured From
					// goes to ChainageToReverse and the measured To goes to ChainageFromReverse.
					contractRoad.ChainageToReverse = lineChainageFrom;
					contractRoad.ChainageFromReverse = lineChainageTo;
				}

				// Return a WKT for the location
				return new WKTWriter().Write(newMultiline);
			}

			// Reached when the chosen carriageway has no stored geometry.
			return null;
		}
		/// <summary>
		/// Update all children that are inherited to have the same encapsulated locations
		/// </summary>
		private async Task UpdateInherittedChildLocations(int assetID, string locationWKT)
		{
			// Get the inherited children
			var inherittedComponents = await _assetService.GetInheritedChildren(assetID);
			// Each inherited child gets the same WKT, and then its own inherited children are
			// handled by recursion, depth first.
			foreach (var component in inherittedComponents)
			{
				// Only need to update the first asset location - it will be used as the encapsulated location
				var assetLocations = await _assetLocationRepository.WhereAsync(al => al.AssetID == component._id);
				foreach (var assetLocation in assetLocations)
				{
					// Every location row of the child is updated with raw SQL. Single quotes in
					// the WKT are doubled so it fits inside the SQL string literal. The modified
					// time and user are stamped on each row.
					await _assetLocationRepository.ExecuteCommandAsync(
						$"update AssetLocation set Location=GeomFromText('{locationWKT?.Replace("'", "''")}'), Modified={TimeUtility.UnixTime}, ModifiedUserID={App.UserID} where _id={assetLocation._id}");
				}

				// Recursively call function until no more children
				await UpdateInherittedChildLocations(component._id, locationWKT);
			}
		}
		#region ISyncHandler

		private void OnSyncMessage(SyncMessage message)
		{
			// Only record-uploaded sync messages are acted on; all other sync message types are
			// ignored.
			if (message.SyncMessageType == SyncMessage.MessageType.RecordUploaded)
			{
				SyncMessageRecordUploaded(message.RecordUploadDetails);
			}
		}

		#endregion

		#endregion
	}
}
