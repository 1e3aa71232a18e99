/*
 * Backs the asset location editing tab, where the user sets an asset's contracts, direction,
 * chainage and parent asset position, and sees or draws its location on a map. Prepare copies the
 * navigation arguments into per-contract selection rows and the location properties, then clears
 * the map's asset layers and wires its tap and shape-drawing commands. Initialize, which runs
 * after Prepare, decides which contract rows are editable from active contract-owner settings and
 * loads contract roads for the selected parent asset. It then raises property notifications and
 * places the asset locations on the map. The _initialized and _dontAdjustGps flags are shared
 * state that Prepare changes while it assigns properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using NormeTix.Data;
using NormeTix.Data.DataServices.AssetLocationAssets;
using NormeTix.Data.DataServices.AssetLocations;
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.DataServices.AssetTypes;
using NormeTix.Data.DataServices.ContractRoads;
using NormeTix.Data.DataServices.Contracts;
using NormeTix.Data.DataServices.Location;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Data.Repository;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using NormeTix.ViewModels.DropDown;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Location;
using NetTopologySuite.Geometries;
using Polygon = NetTopologySuite.Geometries.Polygon;
using Plugin.Media.Abstractions;
using NetTopologySuite;
using Plugin.FirebasePushNotification;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using SkiaSharp;
using static NormeTix.DatabaseValue;

namespace NormeTix.ViewModels
{
	public partial class EditAssetLocationViewModel : MvxViewModel<EditAssetViewArguments>, IAssetTabViewModel
	{
		/// <summary>
		/// Services are injected once through the constructor and never reassigned.
		/// </summary>
		private readonly IAssetService _assetService = null;
		private readonly IAssetLocationService _assetLocationService = null;
		private readonly IAssetLocationAssetService _assetLocationAssetService = null;
		private readonly IReadableRepositoryAsync<AssetType> _assetTypeRepository = null;
		private readonly IBarcodeScannerService _barcodeScannerService = null;
		private readonly IContractRoadService _contractRoadService = null;
		private readonly IReadableRepositoryAsync<ContractSetting> _contractSettingRepository = null;
		private readonly ICrashReportingService _crashReportingService = null;
		private readonly IDbSettingService _dbSettingService = null;
		private readonly ILocationService _locationService = null;
		private readonly ILocationTrackingService _locationTrackingService = null;
		private readonly ILogService _logService = null;
		private readonly ITerminologyService _termService = null;
		private readonly IUserDialogs _userDialogService = null;

		//  arguments for preparing the view model from the view
		private EditAssetViewArguments _parameter = null;
		private TaskCancel _cancelLocationChangeAction = null;

		/// <summary>
		/// Stays false while Prepare assigns properties and is set to true as its last step.
		/// </summary>
		private bool _initialized = false;
		/// <summary>
		/// True when the arguments carry no AssetID, meaning the asset is being created rather than
		/// edited.
		/// </summary>
		private bool _newAsset = false;
		/// <summary>
		/// Ten seconds.
		/// </summary>
		private TimeSpan _longToastTime = new TimeSpan(0, 0, 10);
		private List<AssetMapItemViewModel> _assetLocations = null;

		// for temporarily storing the asset's start & end markers
		private AssetMapItemViewModel _assetStartMarker = null;
		private AssetMapItemViewModel _assetEndMarker = null;
		private AssetType _parentAssetType = null;
		/// <summary>
		/// Set to true at the start of Prepare and back to false at its end, so it is only true
		/// while the arguments are being copied in.
		/// </summary>
		private bool _dontAdjustGps = false;
		private bool _spatialTypeAllowsEditing = true;
		/// <summary>
		/// Starts true, and SetCanEditPerContract only ANDs more conditions into it, so a single
		/// contract that fails the checks turns it false.
		/// </summary>
		private bool _isContractOwner = true;

		/// <summary>
		/// Created once and never replaced, which is why Prepare removes the previous asset's
		/// layers by key instead of building a new map.
		/// </summary>
		public MapViewModel MapViewModel { get; } = new MapViewModel {ShowFollowMeOption = false, RememberFollowMe = false, NavigateEnabled = true};
		/// <summary>
		/// Filter items are identified by the asset's _id.
		/// </summary>
		public TextDropDownFilterViewModel<int, AssetCore, AssetFilter> AssetTextFilterViewModel { get; } = new TextDropDownFilterViewModel<int, AssetCore, AssetFilter>(a => a._id);

		private const int RangeForNearbyAsset = 1000;
		private const int DefaultLengthForNewAsset = 50;
		private List<Polygon> _allPolygons = new List<Polygon>();
		private List<Coordinate> _currentPolygon = null;
		/// <summary>
		/// Loaded in Initialize only when a parent asset is selected; otherwise it is left
		/// untouched there.
		/// </summary>
		private List<ContractRoadWithWkb> _contractRoads = null;

		/// <summary>
		/// Keys for the map layers that Prepare removes before a new asset is shown.
		/// </summary>
		public const string AssetLocationsMapKey = "AssetLocations";
		public const string ParentAssetLocationsMapKey = "ParentAssetLocations";
		public const string AssetStartEndPointsMapKey = "AssetStartEndPoints";

		public List<AssetCore> _parentAssets = new List<AssetCore>();
		private bool _assetParentLoading = false;
		private bool _scanAssetEnabled = false;
		private int? _chainageFrom = null;
		private int? _chainageTo = null;
		private bool _showOffset = false;
		/// <summary>
		/// Together with _offsetSide, this holds the magnitude of the parent offset; its sign is
		/// carried by the side.
		/// </summary>
		private int? _offset = null;
		private Side? _offsetSide = null;
		private AssetCore _selectedParentAsset = null;
		private Carriageway? _direction = null;
		private ParentAssetPosition? _parentPosition = null;
		private bool _determiningClosestParentAsset = false;
		private bool _determiningClosestChainageFrom = false;
		private bool _determiningClosestChainageTo = false;
		private MvxObservableCollection<ContractAssetViewModel> _contractAssets = new MvxObservableCollection<ContractAssetViewModel>();
		private string _contractsDescription = null;
		private Field? _invalidField = null;
		private string _invalidMessage = null;
		private bool _invalidDisplayed = false;
		private AssetType _assetType = null;
		private string _chainageTerm;

		// events
		public event EventHandler PopulateAssetRequest;
		public event EventHandler DirectionChanged;
		public event EventHandler ChainageFromChanged;
		public event EventHandler ChainageToChanged;
		private event EventHandler<OffsetChangedEventArgs> OffsetChanged;
		public event EventHandler ContractsChanged;
		public event EventHandler<EditAssetLocationCalculatingEventArgs> CalculatingValues;
		public event EventHandler<ValidationEventArgs> Validated;

		// commands
		public ICommand DirectionChangedCommand => new MvxAsyncCommand(DirectionChangedCommandAction);
		public ICommand ChainageFromChangedCommand => new MvxAsyncCommand(ChainageFromChangedCommandAction);
		public ICommand ChainageToChangedCommand => new MvxAsyncCommand(ChainageToChangedCommandAction);
		public ICommand DetermineClosestParentAssetCommand => new MvxAsyncCommand(DetermineClosestParentAsset);
		public ICommand DetermineClosestChainageFromOnSelectedAssetCommand => new MvxAsyncCommand(DetermineClosestChainageFromOnSelectedAsset);
		public ICommand DetermineClosestChainageToOnSelectedAssetCommand => new MvxAsyncCommand(DetermineClosestChainageToOnSelectedAsset);
		public ICommand ScanAssetBarcodeCommand => new MvxAsyncCommand(ScanAssetBarcode);
		public ICommand UseCurrentLocationCommand => new MvxAsyncCommand(UseCurrentLocation);
		/// <summary>
		/// Records the user action for crash reports before changing Direction.
		/// </summary>
		public ICommand ForwardSelectedCommand => new MvxCommand(() => { _crashReportingService.RecordAction("EditAssetLocationViewModel - ForwardSelectedCommand", nameof(EditAssetLocationViewModel)); Direction = Carriageway.Forward; });
		public ICommand ReverseSelectedCommand => new MvxCommand(() => { _crashReportingService.RecordAction("EditAssetLocationViewModel - ReverseSelectedCommand", nameof(EditAssetLocationViewModel)); Direction = Carriageway.Reverse; });
		public ICommand LockedSelectedCommand => new MvxCommand(() => ParentPosition = ParentAssetPosition.Locked);
		public ICommand UnlockedSelectedCommand => new MvxCommand(() => ParentPosition = ParentAssetPosition.Unlocked);
		public ICommand OffsetSelectedCommand => new MvxCommand(() => ParentPosition = ParentAssetPosition.Offset);

		public EditAssetLocationViewModel(IAssetLocationService assetLocationService,
			IAssetLocationAssetService assetLocationAssetService,
			IAssetService assetService,
			IReadableRepositoryAsync<AssetType> assetTypeRepository,
			IBarcodeScannerService barcodeScannerService,
			IContractRoadService contractRoadService,
			IReadableRepositoryAsync<ContractSetting> contractSettingRepository,
			ICrashReportingService crashReportingService,
			IDbSettingService dbSettingService,
			ILocationService locationService,
			ILocationTrackingService locationTrackingService,
			ILogService logService,
			ITerminologyService termService,
			IUserDialogs userDialogService)
		{
			_assetService = assetService;
			_assetLocationAssetService = assetLocationAssetService;
			_assetLocationService = assetLocationService;
			_assetTypeRepository = assetTypeRepository;
			_barcodeScannerService = barcodeScannerService;
			_contractRoadService = contractRoadService;
			_contractSettingRepository = contractSettingRepository;
			_crashReportingService = crashReportingService;
			_dbSettingService = dbSettingService;
			_locationService = locationService;
			_locationTrackingService = locationTrackingService;
			_logService = logService;
			_termService = termService;
			_userDialogService = userDialogService;

			_crashReportingService.RecordAction(nameof(EditAssetLocationViewModel));
		}

		/// <summary>
		/// Rebuilds all tab state from the arguments, so calling it again for a different asset
		/// replaces the previous asset's rows, map items and flags.
		/// </summary>
		public override void Prepare(EditAssetViewArguments parameter)
		{
			// Kept for Initialize, which reads SelectedContractIDs when loading contract roads.
			_parameter = parameter;
			_initialized = false;

			_newAsset = !parameter.AssetID.HasValue;
			InvalidDisplayed = false;
			_dontAdjustGps = true;

			List<ContractAssetViewModel> contractAssets = new List<ContractAssetViewModel>();

			// One row per contract in the arguments; a row starts selected when an existing
			// ContractAsset links it to the asset, and new assets get AssetID 0.
			foreach (Contract contract in parameter.Contracts)
			{
				ContractAsset contractAsset = parameter.ContractAssets.Find(ca => ca.ContractID == contract._id);
				ContractAssetViewModel newContractAsset = new ContractAssetViewModel
				{
					AssetID = parameter.AssetID ?? 0,
					ContractID = contract._id,
					ContractName = contract.Name,
					Selected = contractAsset != null,
				};

				// Every call to Prepare builds new rows, so the handler is attached to the new
				// objects.
				newContractAsset.ContractSelected += NewContractAsset_ContractSelected;
				contractAssets.Add(newContractAsset);

				// If contract selected, add contract ID to parameter if not present
				if (newContractAsset.Selected && (!_parameter?.SelectedContractIDs?.Any(c => c == contract._id) ?? true))
				{
					_parameter.SelectedContractIDs ??= new List<int>();
					_parameter.SelectedContractIDs.Add(contract._id);
				}
			}

			// The editing-disabled message takes priority; when both checks pass, the description
			// is left unchanged.
			if (!CanEdit)
				ContractsDescription = "Editing disabled";
			else if (!ContractsEnabled)
				ContractsDescription = "May only be changed on new assets";

			// Clear then AddRange, so bindings get one reset and one add notification instead of
			// one per row.
			ContractAssets.Clear();

			// use collection add range so we only get 1 notification
			ContractAssets.AddRange(contractAssets);

			// proximity filtering
			AssetProximityFilterViewModel = parameter.AssetProximityFilterViewModel;

			// The parent list is emptied before the selected parent is restored from the
			// arguments.
			ParentAssets.Clear();
			SelectedParentAsset = parameter.SelectedParentAsset;
			Direction = parameter.AssetDetails.Direction;
			// If the arguments give no position, it defaults to null when there is no parent asset
			// type, to Locked for a linear parent and to Offset for any other parent; for example,
			// a point parent gives Offset.
			_parentPosition = parameter.AssetDetails.ParentAssetPosition;
			if (!_parentPosition.HasValue)
				_parentPosition = parameter.ParentAssetTypeID == null ? null : parameter.AssetDetails.ParentSpatialType == AssetTypeSpatialType.Linear ? ParentAssetPosition.Locked : ParentAssetPosition.Offset;
			// Writes the default back into the arguments so they carry the same position as the
			// view model.
			if (parameter.AssetDetails.ParentAssetPosition == null)
				parameter.AssetDetails.ParentAssetPosition = _parentPosition;
			// _parentPosition was assigned through the field, so the integer binding is notified
			// by hand.
			RaisePropertyChanged(() => ParentPositionInt);
			ChainageFrom = parameter.AssetDetails.ChainageFrom;
			ChainageTo = parameter.AssetDetails.ChainageTo;
			ChainageTerm = _termService.GetTerminology(TerminologyKey.Chainage);

			ShowOffset = _parentPosition == ParentAssetPosition.Offset;
			// OffsetX is split into side and magnitude: -3 gives Right with Offset 3, while 3
			// gives Left with Offset 3, and 0 gives Left with Offset 0.
			if (parameter.AssetDetails.ParentAssetPositionOffsetX != null)
			{
				int offsetX = (int)parameter.AssetDetails.ParentAssetPositionOffsetX;
				OffsetSide = offsetX < 0 ? Side.Right : Side.Left;
				Offset = Math.Abs(offsetX);
			}

			// Map taps are routed to HandleMapTapped with the tapped coordinate.
			MapViewModel.MapTappedCommand = new MvxAsyncCommand<Coordinate>(HandleMapTapped);

			_parentAssetType = parameter.ParentAssetType;
			// Removes the previous asset's locations, parent locations and start/end points so
			// none remain on the reused map.
			_assetLocations?.Clear();
			MapViewModel.RemoveItems(AssetLocationsMapKey);
			MapViewModel.RemoveItems(ParentAssetLocationsMapKey);
			MapViewModel.RemoveItems(AssetStartEndPointsMapKey);
			MapViewModel.ShapeEditModeCommand = new MvxCommand(SetShapeEditMode);
			MapViewModel.ClearShapesCommand = new MvxCommand(ClearShapes);
			MapViewModel.AddShapeVertexAtLocationCommand = new MvxAsyncCommand(AddVertexAtDeviceLocation);
			MapViewModel.UndoShapeCommand = new MvxAsyncCommand(UndoShape);
			MapViewModel.CompleteShapeCommand = new MvxAsyncCommand(CompleteShape);
			// Shape drawing is offered only for polygon asset types whose location may be edited,
			// and drawing mode always starts off.
			MapViewModel.AllowDrawing = AssetType?.SpatialType == (int)AssetTypeSpatialType.Polygon && CanEditLocation;
			MapViewModel.InDrawingMode = false;
			MapViewModel.EditModeMessage = "Tap on the map to draw a shape then press the complete button to close it.  Press the plus button to set the current location as a point in the shape.";

			// Markers are cleared so they are rebuilt for the current asset.
			_assetStartMarker = null;
			_assetEndMarker = null;
			_initialized = true;
			_dontAdjustGps = false;
			// Raised after the flags are restored so bindings re-read ContractsEnabled with the
			// final state.
			RaisePropertyChanged(() => ContractsEnabled);
		}

		/// <summary>
		/// Relies on Prepare having filled ContractAssets and _parameter, because edit rights and
		/// contract roads are derived from them.
		/// </summary>
		public async override Task Initialize()
		{
			await base.Initialize();
			await SetCanEditPerContract();

			ScanAssetEnabled = await _dbSettingService.GetBooleanValue("Asset Barcode Enabled", false);

			if (SelectedParentAsset != null)
			{
				// Roads are filtered to the selected parent asset and the contracts chosen in
				// Prepare.
				_contractRoads = await _contractRoadService.GetContractRoads(new ContractRoadFilter { AssetIDs = new List<int> { SelectedParentAsset._id }, ContractIDs = _parameter.SelectedContractIDs }, true);
			}

			// Raised after the contract roads are loaded so bindings re-read the direction and
			// chainage properties.
			await RaisePropertyChanged(() => (HasForwardInContract));
			await RaisePropertyChanged(() => (HasReverseInContract));
			await RaisePropertyChanged(() => (ShowDirection));
			await RaisePropertyChanged(() => (CanEditLocation));
			await RaisePropertyChanged(() => ShowChainageFromButton);
			await RaisePropertyChanged(() => ShowChainageToButton);

			await MapViewModel.Initialize();
			// Started without awaiting, so the rest of Initialize continues while custom layers
			// load.
			MapViewModel.LoadCustomLayers().DoNotAwait();
			await MapViewModel?.SetLocationInfoVisible();
			await SetAssetLocationsOnMap(true);
		}

		/// <summary>
		/// A row becomes editable only when CanEdit and ContractsEnabled hold and either the
		/// contract has no active ContractOwner setting or that setting equals this company's ID.
		/// With company 12, a setting of "15" locks the row and adds the owner note to its name,
		/// while "12" leaves it editable.
		/// </summary>
		private async Task SetCanEditPerContract()
		{
			// Every row is locked first, so only rows that pass the checks below are unlocked.
			ContractAssets.ToList().ForEach(ca => ca.CanEdit = false);

			// Active ContractOwner settings are fetched once and matched to each row by
			// ContractID.
			var contractSettings = await _contractSettingRepository.WhereAsync(cs => cs.Status == (int)Status.Active && cs.Name == "ContractOwner");

			foreach (var contractAssetViewModel in ContractAssets)
			{
				// Determine whether assignments should be allowed based on security
				var canEditBasedOnSec = CanEdit && ContractsEnabled;

				ContractSetting contractSetting = contractSettings.FirstOrDefault(cs => cs.ContractID == contractAssetViewModel.ContractID);

				// Determine whether assignment should be allowed based on the setting
				if (canEditBasedOnSec && contractSetting != null)
				{
					// The owner note is added only when security would otherwise allow editing,
					// and the comparison is on the ID as a string.
					if (contractSetting.Value != App.CompanyID.ToString())
					{
						contractAssetViewModel.ContractName += " (may only be set by the contract owner)";
					}
				}

				bool allowedPerSetting = contractSetting == null || contractSetting.Value == App.CompanyID.ToString();

				contractAssetViewModel.CanEdit = canEditBasedOnSec && allowedPerSetting;

				// Combines all rows, so the view model counts as contract owner only if every
				// contract allowed editing.
				_isContractOwner = _isContractOwner && CanEdit && allowedPerSetting;
			}
		}

		/// <summary>
		/// Does nothing when there is no tracking service or it holds no current coordinates.
		/// </summary>
		private async Task UseCurrentLocation()
		{
			if (_locationTrackingService?.CurrentLocation?.Coordinates is MvxCoordinates coordinates)
			{
				await SetAssetGPS(coordinates.Latitude, coordinates.Longitude, false);
			}
		}
	}
}
