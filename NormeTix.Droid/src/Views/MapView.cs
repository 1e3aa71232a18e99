using Android.Content;
using AndroidX.AppCompat.App;
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Views.Fragments;
using NormeTix.ViewModels;
using NormeTix.Services;
using System.Collections.Generic;
using NormeTix.LocalModels;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using MvvmCross.IoC;
using Com.Google.Maps.Android.Clustering;
using NormeTix.Droid.CustomViews;
using Com.Google.Maps.Android.Clustering.View;
using MvvmCross.ViewModels;
using System.ComponentModel;
using MvvmCross.Commands;
using System.Linq;
using NormeTix.Droid.Extensions;
using NormeTix.Droid.Services;
using NormeTix.Extensions;
using NormeTix.ViewLogic.Enumerations;
using System.Collections.Specialized;
using NetTopologySuite.Geometries;
using NormeTix.Models;
using NetTopologySuite.Operation.Distance;
using NormeTix.Maps;
using MvvmCross.Base;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Marker = Android.Gms.Maps.Model.Marker;
using AndroidX.Fragment.App;
using NormeTix.Droid.Maps;
using Android.Graphics.Drawables;
using Android.Graphics;
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.Messenger;
using System.Collections;
using System.Windows.Input;
using MvvmCross.Plugin.WebBrowser;
using ZXing.Mobile;
using Point = NetTopologySuite.Geometries.Point;
using Polygon = NetTopologySuite.Geometries.Polygon;
using Location = Xamarin.Essentials.Location;

namespace NormeTix.Droid.Views
{
    /// <summary>
    /// MvvmCross presents this fragment as the tab titled "Map" inside the tab layout and pager
    /// with these resource ids, hosted by the activity for HomeViewModel with EditInspectionTabView
    /// as the host fragment view.
    /// </summary>
    [MvxTabLayoutPresentation(TabLayoutResourceId = Resource.Id.Tabs, ViewPagerResourceId = Resource.Id.pager, Title = "Map", ActivityHostViewModelType = typeof(HomeViewModel), FragmentHostViewType = typeof(EditInspectionTabView))]
    public class MapView : MvxFragment<MapViewModel>, IMvxFragmentView, GoogleMap.IOnCameraIdleListener, ClusterManager.IOnClusterClickListener
    {
        public ICommand HandleItemSelected { get; set; }
        /// <summary>
        /// Stroke widths in pixels, scaled from 3 and 6 by the display multiplier; with a
        /// multiplier of 2 they are 6 and 12. The standard width is the resting width, and the
        /// wider one marks highlighted or selected lines and polygons.
        /// </summary>
        private readonly float _lineWidthStandard = 3 * DisplayHelper.DpiMultiplier;
        /// <summary>
        /// UnhighlightLines and DeselectPolylinesAndPolygons set shapes back to _lineWidthStandard,
        /// so both widths must stay in step with the values given to CreateOptionsAndShape.
        /// </summary>
        private readonly float _lineWidthSelected = 6 * DisplayHelper.DpiMultiplier;

        /// <summary>
        /// One ClusterManager per list key. ClusterList and AddItemsForKeys create entries,
        /// RemoveItemsForKeys drops them, and SelectViewModelCommand replaces one. AddGeometryToMap
        /// treats a key with a non-null entry as clustered.
        /// </summary>
        private readonly Dictionary<string, ClusterManager> _clusterManagers = new Dictionary<string, ClusterManager>();
        /// <summary>
        /// Every marker, polyline and polygon drawn for each list key. Selection, highlighting,
        /// updates, removal and the camera-idle show/hide pass all find shapes by walking these
        /// lists.
        /// </summary>
        private readonly Dictionary<string, List<IMarkerOrOverlayWithViewModel>> _markersAndOverlays = new Dictionary<string, List<IMarkerOrOverlayWithViewModel>>();
        /// <summary>
        /// Icon cache keyed by resource id and size, by activity text and colours, or by activity
        /// type or capital-work colour, depending on which setter wrote it.
        /// </summary>
        private readonly Dictionary<string, BitmapDescriptor> _jobMarkerImages = new Dictionary<string, BitmapDescriptor>();
        /// <summary>
        /// Normal inspection icons keyed as "{AssetTypePrefix}_{status number}", filled by
        /// SetInspectionMarkerOptionsIcon.
        /// </summary>
        private readonly Dictionary<string, BitmapDescriptor> _inspectionMarkers = new Dictionary<string, BitmapDescriptor>();
        /// <summary>
        /// Asset icons without conditional colours, keyed by asset type id.
        /// </summary>
        private readonly Dictionary<int, BitmapDescriptor> _assetTypeMarkers = new Dictionary<int, BitmapDescriptor>();
        /// <summary>
        /// Asset icons with a conditional colour, keyed by the background and foreground hex pair.
        /// </summary>
        private readonly Dictionary<string, BitmapDescriptor> _conditionalMarkers = new Dictionary<string, BitmapDescriptor>();
        /// <summary>
        /// Styled-feature icons without a feature name, keyed by the hex of the marker colour.
        /// </summary>
        private readonly Dictionary<string, BitmapDescriptor> _customMapLayerMarkerImages = new Dictionary<string, BitmapDescriptor>();

        /// <summary>
        /// The single invisible marker used as an info-window anchor. SetMarkerSelected removes the
        /// old one from the map before creating the next.
        /// </summary>
        private MarkerWithViewModel _hiddenMarker = null;

        /// <summary>
        /// Lines widened by HighlightLineCommand. UnhighlightLines resets their width and then
        /// replaces the list.
        /// </summary>
        private List<PolylineWithViewModel> _highlightedPolylines = new List<PolylineWithViewModel>();

        /// <summary>
        /// Shapes widened and raised by SelectItemsWithViewModel. DeselectPolylinesAndPolygons
        /// restores them and starts new lists. MapItemUpdated checks these lists to drop a
        /// selection whose item is being redrawn.
        /// </summary>
        private List<PolylineWithViewModel> _selectedPolylines = new List<PolylineWithViewModel>();
        private List<PolygonWithViewModel> _selectedPolygons = new List<PolygonWithViewModel>();
        /// <summary>
        /// A list of delegates to be run once the mapView finishes loading/layout changed with width greater than 0
        /// </summary>
        public List<Action> _postReadyActions = new List<Action>();
        /// <summary>
        /// Each entry pairs an add and a remove action for one subscription. OnCreateView adds them
        /// all, and OnDestroyView removes the same set.
        /// </summary>
        private readonly List<IHandler> _handlers = new List<IHandler>();
        /// <summary>
        /// Filled once per OnCreateView and read by TapToleranceRange.
        /// </summary>
        private readonly Dictionary<int, double> _zoomScales = new Dictionary<int, double>();

        /// <summary>
        /// Tile overlays currently on the map, kept so AddCapabilitiesToMap can remove them before
        /// adding a new set.
        /// </summary>
        private readonly List<TileOverlay> _tileOverlays = new List<TileOverlay>();

        /// <summary>
        /// Zoom level below which clustered lists drop their lines and polygons. It is also handed
        /// to CreateOptionsAndShape for each shape.
        /// </summary>
        private readonly int _minZoomForLines = 9;

        /// <summary>
        /// Camera target used at zoom 6 when the view model has no saved camera setting.
        /// </summary>
        public LatLng DefaultLocation { get; set; } = new LatLng(CompanySettings.DefaultCoordinate.Latitude, CompanySettings.DefaultCoordinate.Longitude);

        /// <summary>
        /// Read only inside the map-ready callback, both to enable the button and to decide whether
        /// to reposition it, so it has to be set before the map finishes loading.
        /// </summary>
        public bool ShowMyLocationButton { get; set; }

        /// <summary>
        /// Kept so the removal action in _handlers can call Clear and stop the listener.
        /// </summary>
        MvxPropertyChangedListener _followMeActiveListener;
        MvxPropertyChangedListener _satelliteViewListener;

        /// <summary>
        /// Resolved in OnCreateView and used only by Map_MyLocationChange to publish the device
        /// position.
        /// </summary>
        IMvxMessenger _messenger;

        /// <summary>
        /// Guards the swap of _cancelShowItemsOnCamera, so two show/hide passes cannot both keep
        /// running as current.
        /// </summary>
        object _cancelShowItemsOnCameraLock = new object();
        /// <summary>
        /// The item whose info window was last opened. AddItemsForKeys hides its window before
        /// redrawing, and OnCameraIdle reselects it when it is an asset.
        /// </summary>
        private IMarkerOrOverlayWithViewModel _selectedMarker;
        /// <summary>
        /// List key mapped to that list's Cluster flag, written by AddListToMap. Only keys marked
        /// true are touched by RemoveAllMarkersAndOverlays and
        /// ShowHideMarkersAndOverlaysAccordingToBounds.
        /// </summary>
        private readonly Dictionary<string, bool> _listIsClustered = new Dictionary<string, bool>();
        /// <summary>
        /// Token of the show/hide pass now running. A newer pass cancels it through this field.
        /// </summary>
        private TaskCancel _cancelShowItemsOnCamera = null;

        /// <summary>
        /// Builds the view, starts asynchronous map creation, and sets up view-model wiring in this
        /// order: zoom table, map request, handler list, commands, then attaching the handlers. Any
        /// exception is logged and the method returns null instead of a view.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base result is not used. The view returned is the one produced by BindingInflate
            // below.
            base.OnCreateView(inflater, container, savedInstanceState);
            try
            {
                // The inflated layout holds the child map fragment looked up by
                // Resource.Id.container further down.
                var view = this.BindingInflate(Resource.Layout.fragment_map, container, false);

                this.BindingInflate(Resource.Layout.list_header_view, container, false);

                // The fields survive when the fragment's view is destroyed and recreated, so new
                // empty lists mean a recreated view starts with no highlighted or selected shapes.
                _highlightedPolylines = new List<PolylineWithViewModel>();
                _selectedPolylines = new List<PolylineWithViewModel>();
                _selectedPolygons = new List<PolygonWithViewModel>();

                // Map scale denominator per integer zoom level, used to turn a tap into a search
                // tolerance. Each level halves the one before. A key exists only for zooms 1 to
                // 21, so the tap handlers cap the rounded zoom at 21.
                _zoomScales[1] = 591657550.500000;
                _zoomScales[2] = 295828775.250000;
                _zoomScales[3] = 147914387.625000;
                _zoomScales[4] = 73957193.820000;
                _zoomScales[5] = 36978596.906250;
                _zoomScales[6] = 18489298.453125;
                _zoomScales[7] = 9244649.226563;
                _zoomScales[8] = 4622324.614000;
                _zoomScales[9] = 2311162.306641;
                _zoomScales[10] = 1155581.153320;
                _zoomScales[11] = 577790.576660;
                _zoomScales[12] = 288895.288400;
                _zoomScales[13] = 144447.644160;
                _zoomScales[14] = 72223.822090;
                _zoomScales[15] = 36111.911040;
                _zoomScales[16] = 18055.955520;
                _zoomScales[17] = 9027.977761;
                _zoomScales[18] = 4513.988880;
                _zoomScales[19] = 2256.994440;
                _zoomScales[20] = 1128.497220;
                _zoomScales[21] = 564.248610;

                // Must be set before the map can raise MyLocationChange, which the map-ready
                // callback subscribes to.
                _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();

                // The map lives in a child fragment, so ChildFragmentManager is used, and the Java
                // object is cast to SupportMapFragment.
                var mapFragment = ChildFragmentManager.FindFragmentById(Resource.Id.container).JavaCast<SupportMapFragment>();
                // MapOnReady exposes the map-ready callback as a .NET event, so the lambda below
                // can capture locals such as mapFragment.
                var mapReady = new MapOnReady();
                // Runs once when Google Maps finishes creating the map. Map stays null until then,
                // so everything gated on Map waits for this callback.
                mapReady.MapReady += (object sender, MapOnReady.OnMapReadyEventArgs args) =>
                {
                    // Setting Map first matters: RunNowOrPostReady, Items_CollectionChanged and
                    // AddCapabilitiesToMap all do nothing or queue while it is null.
                    Map = args.Map;
                    // Starts from the view model's permission flag. ViewModel_PropertyChanged
                    // keeps it in sync later when MyLocationAllowed changes.
                    Map.MyLocationEnabled = ViewModel?.MyLocationAllowed ?? false;
                    // The device position reported by the map is forwarded as a messenger message
                    // by Map_MyLocationChange.
                    Map.MyLocationChange += Map_MyLocationChange;
                    Map.UiSettings.MyLocationButtonEnabled = ShowMyLocationButton;

                    // The first call in OnCreateView ran while Map was null and added nothing, so
                    // this is where tile layers first appear if capabilities are already loaded.
                    AddCapabilitiesToMap();

                    if (ShowMyLocationButton)
                    {
                        // Finds the location button by a fixed view id so it can be moved to the
                        // bottom left. If no such view exists, or its layout params are not a
                        // RelativeLayout, it is left where it is.
                        var locationButton = mapFragment.View?.FindViewById(2);
                        if (locationButton?.LayoutParameters is Android.Widget.RelativeLayout.LayoutParams layoutParams)
                        {
                            layoutParams.AddRule(Android.Widget.LayoutRules.AlignParentBottom);
                            layoutParams.AddRule(Android.Widget.LayoutRules.AlignParentLeft);
                            // Passing 0 as the anchor removes the rule, which cancels the button's
                            // default top-right placement.
                            layoutParams.AddRule(Android.Widget.LayoutRules.AlignParentRight, 0);
                            layoutParams.AddRule(Android.Widget.LayoutRules.AlignParentTop, 0);
                            layoutParams.SetMargins(0, 0, 0, 10);
                            locationButton.LayoutParameters = layoutParams;
                        }
                    }

                    // Declared outside the try so the catch can include the attempted target in
                    // its log message.
                    CameraPosition initialMapPosition = null;
                    try
                    {
                        // A saved camera takes priority. Otherwise the camera opens at the default
                        // coordinate at zoom 6.
                        if (ViewModel.LoadedCameraSetting && ViewModel.CameraSetting != null)
                        {
                            // The command assigned further down in OnCreateView, which by now has
                            // run, posts MoveCameraToLoadedSetting to the UI thread. The
                            // null-conditional call skips it if the command is not set.
                            ViewModel.CameraLoadedCommand?.Execute(null);
                        }
                        else
                        {
                            // FromLatLngZoom builds a position with no tilt or bearing. MoveCamera
                            // jumps there without animating.
                            initialMapPosition = CameraPosition.FromLatLngZoom(DefaultLocation, 6);
                            Map.MoveCamera(CameraUpdateFactory.NewCameraPosition(initialMapPosition));
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Mvx.IoCProvider.TryResolve(out ILogService logService);
                        logService?.AddServerAndLocalLog(LogLevel.Important, nameof(MapView),
                            $"{nameof(OnCreateView)} - Failed to move camera to initial location, Map: {Map}; camera position: {initialMapPosition?.Target?.Latitude}, {initialMapPosition?.Target?.Longitude}.", ex,
                            FullSyncService.LastHost);
                    }

                    try
                    {
                        // Runs queued actions now if the view already has a width. Otherwise
                        // MapLoaded can trigger them later.
                        Map.SetOnMapLoadedCallback(new MapLoaded(this));
                        // Tries the queued camera and cluster actions at once. If the view still
                        // has no width, they stay queued for the MapLoaded callback.
                        RunPostReadyActions();
                       
                        // These map events are subscribed directly rather than through _handlers,
                        // so they stay attached for the map's lifetime and are not detached in
                        // OnDestroyView.
                        Map.MarkerDragStart += Map_MarkerDragStart;
                        Map.MarkerDragEnd += Map_MarkerDragEnd;
                        // Info-window content comes from MapInfoWindowAdapter, which picks a
                        // layout from the marker's tag.
                        Map.SetInfoWindowAdapter(new MapInfoWindowAdapter(Context));
                        Map.InfoWindowClick += Map_InfoWindowClick;
                        // Marker taps and empty-map taps both go to MarkerOrOverlayTappedCommand
                        // with a tolerance. The view model decides what was hit.
                        Map.MarkerClick += Map_MarkerClick;
                        Map.MapClick += Map_MapClick;
                        // CameraMove reports every intermediate camera position, while the idle
                        // listener on the next line runs the heavier re-cluster and show/hide work
                        // only once the camera stops.
                        Map.CameraMove += Map_CameraMove;
                        Map.SetOnCameraIdleListener(this);
                        // Hides the map toolbar that would otherwise appear when a marker is
                        // tapped.
                        Map.UiSettings.MapToolbarEnabled = false;

                        // Applies the current satellite setting. Later changes arrive through the
                        // property listeners added below.
                        SetSatelliteView();
                    }
                    catch (System.Exception ex)
                    {
                        // The inner try keeps a failure while logging or showing the dialog from
                        // escaping the map-ready callback.
                        try
                        {
                            Mvx.IoCProvider.TryResolve(out ILogService logService);
                            logService?.AddServerAndLocalLog(LogLevel.Important, nameof(MapView),
                               $"{nameof(OnCreateView)} - Failed to setup map properly, Map: {Map}.", ex,
                               FullSyncService.LastHost);

                            var builder = new AlertDialog.Builder(Activity);
                            // The OK button only dismisses the dialog. Setup is not retried.
                            builder.SetPositiveButton("OK", (s, e) =>
                            {
                                (s as AlertDialog)?.Dismiss();
                            });
                            builder.SetTitle("Map error");
                            builder.SetMessage("An error occurred whilst setting up the map. Some actions and/or features of the map may not function properly.");
                            builder.Show();
                        }
                        catch (System.Exception) { }
                    }

                    // Items that arrived before the map was ready are drawn here, because
                    // Items_CollectionChanged ignores changes while Map is null.
                    if (!ViewModel.Items.IsNullOrEmpty())
                    {
                        // Passes no caller token, so these additions can only be cancelled through
                        // the per-key tokens in CancelUpdateMarkers.
                        AddItemsForKeys(ViewModel.Items, null).DoNotAwait();
                    }

                };
                // Map creation is asynchronous. The rest of OnCreateView runs, and the view is
                // returned, before the callback sets Map.
                mapFragment.GetMapAsync(mapReady);

                // Every subscription goes through _handlers so OnDestroyView can detach exactly
                // what is attached here. Nothing is attached until the ForEach further down runs.
                _handlers.Add(new Handler<EventHandler<CancellableNotifyCollectionChangedEventArgs>>(Items_CollectionChanged, handler => ViewModel.Items.CancellableCollectionChanged += handler, handler => ViewModel.Items.CancellableCollectionChanged -= handler));
                // An empty-space tap clears the selection and forwards the tapped coordinate to
                // MapTappedCommand.
                _handlers.Add(new Handler<EventHandler<MapItemSelectedEventArgs>>(ViewModel_ClearSelections, handler => ViewModel.EmptySpaceTapped += handler, handler => ViewModel.EmptySpaceTapped -= handler));
                _handlers.Add(new Handler<EventHandler<MapItemSelectedEventArgs>>(ViewModel_MapItemSelected, handler => ViewModel.MapItemSelected += handler, handler => ViewModel.MapItemSelected -= handler));
                _handlers.Add(new Handler<EventHandler<MapItemUpdatedEventArgs>>(ViewModel_MapItemUpdated, handler => ViewModel.MapItemUpdated += handler, handler => ViewModel.MapItemUpdated -= handler));
                // Reacts to bounds, centre and location-permission properties. See
                // ViewModel_PropertyChanged.
                _handlers.Add(new Handler<PropertyChangedEventHandler>(ViewModel_PropertyChanged, handler => ViewModel.PropertyChanged += handler, handler => ViewModel.PropertyChanged -= handler));
                _handlers.Add(new Handler<EventHandler>(ViewModel_MapShown, handler => ViewModel.MapShown += handler, handler => ViewModel.MapShown -= handler));
                _handlers.Add(new Handler<EventHandler>(ViewModel_MapHidden, handler => ViewModel.MapHidden += handler, handler => ViewModel.MapHidden -= handler));
                // LayersLoaded re-adds the tile overlays, because AddCapabilitiesToMap quits while
                // the capability list is empty or the map is null.
                _handlers.Add(new Handler(() => ViewModel.LayersLoaded += ViewModel_LayersLoaded, () => ViewModel.LayersLoaded -= ViewModel_LayersLoaded));

                // This call may run before the map is ready and then does nothing. The map-ready
                // callback calls it again.
                AddCapabilitiesToMap();

                // MvxPropertyChangedListener calls SetSatelliteView whenever SatelliteViewActive
                // changes. The removal action clears the listener and nulls the field.
                _handlers.Add(new Handler(() => _satelliteViewListener = new MvxPropertyChangedListener(ViewModel).Listen(() => ViewModel.SatelliteViewActive, SetSatelliteView), () => { _satelliteViewListener?.Clear(); _satelliteViewListener = null; }));
                // This listener watches SatelliteViewActive and calls SetSatelliteView, the same
                // as the line above, so it does not track FollowMeActive.
                _handlers.Add(new Handler(() => _followMeActiveListener = new MvxPropertyChangedListener(ViewModel).Listen(() => ViewModel.SatelliteViewActive, SetSatelliteView), () => { _followMeActiveListener?.Clear(); _followMeActiveListener = null; }));

                // The view model triggers camera moves through these commands, so the view, which
                // owns the map, carries them out.
                ViewModel.DefaultMapToCurrentLocationCommand = new MvxCommand(MoveCameraToCurrentLocation);
                // The UI-thread hop lets the view model execute this command from any thread,
                // since map calls here run on the UI thread.
                ViewModel.MoveCameraCommand = new MvxCommand(() =>
                {
                    Activity?.RunOnUiThread(() =>
                    {
                        MoveCameraToMinMaxLatLong();
                    });
                });
                ViewModel.CameraLoadedCommand = new MvxCommand(() => 
                { 
                    Activity?.RunOnUiThread(() => 
                    {
                        MoveCameraToLoadedSetting(); 
                    });
                });

                // Walks every list and highlights all polylines whose location UniqueID matches. A
                // null location only clears the previous highlight, because nothing is added to
                // items.
                ViewModel.HighlightLineCommand = new MvxCommand<MapLocation>(location =>
                {
                    UnhighlightLines();
                    var items = new List<IMarkerOrOverlayWithViewModel>();
                    foreach (var mapList in _markersAndOverlays)
                    {
                        foreach (var shape in mapList.Value)
                        {
                            if (location != null && shape.UniqueID == location.UniqueID)
                            {
                                items.Add(shape);
                            }
                        }
                    }

                    HighlightLines(items);
                });

                // Only asset items are handled. For any other item type the command does nothing.
                ViewModel.SelectViewModelCommand = new MvxCommand<MapViewModel.MapItemViewModelAndKey>(vm =>
                   {
                       if (vm.MapItemViewModel is AssetListItemViewModel assetVm)
                       {
                           if (_markersAndOverlays == null || !_markersAndOverlays.ContainsKey(vm.Key))
                               return;

                           // Every shape in this key whose view model has the same MapId is
                           // recoloured, so all parts of a multi-part asset change together.
                           var items = _markersAndOverlays[vm.Key]?.Where(i => i.ViewModel.MapId == vm.MapItemViewModel.MapId)?.ToList();
                           if (items == null)
                           {
                               return;
                           }

                           // Selected assets get the green stroke from SelectOverlays. Unselected
                           // ones get back the colour recorded in UnselectedColour.
                           if (assetVm.Selected)
                           {
                               SelectOverlays(items);
                           }
                           else
                           {
                               UnselectOverlays(items);
                           }

                           // The cluster manager for this key is torn down and rebuilt so the
                           // changed selection is re-rendered. Only Point geometries are added
                           // back; they are looked up as the markers already held in
                           // _markersAndOverlays.
                           _clusterManagers[vm.Key].ClearItems();
                           _clusterManagers[vm.Key].MarkerCollection.Clear();
                           _clusterManagers[vm.Key].Dispose();
                           _clusterManagers[vm.Key] = null;

                           // The new manager gets the same renderer, icon setter and click
                           // listener as every other manager.
                           var clusterManager = CreateClusterManager();
                           // FirstOrDefault returns null if no list has this key, and reading
                           // ItemViewModels on null would throw.
                           foreach (var viewModel in ViewModel.Items.FirstOrDefault(i => i.Key == vm.Key).ItemViewModels.Where(item => item.LocationGeometry != null))
                           {
                               if (viewModel.LocationGeometry is Point)
                               {
                                   // Reuses the marker objects already drawn for this key, so no
                                   // new MarkerWithViewModel objects are created for the rebuild.
                                   var marker = _markersAndOverlays[vm.Key].Find(o => o.ViewModel == viewModel) as MarkerWithViewModel;
                                   clusterManager.AddItem(marker);
                               }
                           }

                           _clusterManagers[vm.Key] = clusterManager;
                           // Cluster renders the rebuilt manager's items on the map with the new
                           // selection state.
                           clusterManager.Cluster();
                       }
                   });

                // Attach the handlers only after the commands above are assigned, so events raised
                // right after attaching can use them.
                _handlers.ForEach(handler => handler.AddHandler());

                // Tells the view model the view's handlers are live. OnDestroyView clears this
                // flag again.
                ViewModel.ViewHandlersAttached = true;

                // The view model can defer follow-me and nearby refresh until the view exists.
                // This starts it without waiting for it to finish.
                if (ViewModel.DelaySetFollowMe)
                {
                    ViewModel.RefreshFollowMeAndNearby().DoNotAwait();
                }
                
                return view;
            }
            catch (System.Exception ex)
            {
                Mvx.IoCProvider.TryResolve(out ILogService logService);
                logService?.AddServerAndLocalLog(LogLevel.Important, nameof(MapView),
                   $"{nameof(OnCreateView)} - Failed to create MapView, bundle {savedInstanceState}.", ex,
                   FullSyncService.LastHost);
                // Returning null gives the fragment no view. The error is only logged.
                return null;
            }
        }

        /// <summary>
        /// Notifies the view model that the view has appeared after the base fragment has started.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            ViewModel.ViewAppearingFinished();
        }

        /// <summary>
        /// Called from OnCreateView, the map-ready callback, LayersLoaded and MapShown. Each call
        /// replaces the whole set of tile overlays with one per server.
        /// </summary>
        private void AddCapabilitiesToMap()
        {
            // Old tile overlays are removed before new ones are added, so repeated calls never
            // stack duplicate layers.
            if (ViewModel.CapabilitiesList.IsNullOrEmpty() || Map == null)
                return;

            // Remove takes each overlay off the map, and Clear then forgets them, so the list
            // always matches what is drawn.
            _tileOverlays.ForEach(to => to.Remove());
            _tileOverlays.Clear();

            foreach (var server in ViewModel.CapabilitiesList)
            {
                if (server.Value != null)
                {
                    // Each server contributes only its first layer and first tile matrix set. A
                    // server missing either one is skipped.
                    var layer = server.Value.Layers.FirstOrDefault();
                    var matrixSet = server.Value.TileMatrixSets.FirstOrDefault();

                    if (layer != null && matrixSet != null)
                    {
                        // Each overlay fetches its tiles through IWmtsService for the chosen layer
                        // and tile matrix set.
                        var wmtsTileProvider = new WmtsTileProvider(Mvx.IoCProvider.Resolve<IWmtsService>(), layer, matrixSet);
                        var tileOverlayOptions = new TileOverlayOptions();
                        tileOverlayOptions.InvokeTileProvider(wmtsTileProvider);
                        // AddTileOverlay returns the overlay handle, which is kept so the next
                        // call can remove it.
                        var tileOverlay = Map.AddTileOverlay(tileOverlayOptions);
                        _tileOverlays.Add(tileOverlay);
                    }
                }
            }
        }

        /// <summary>
        /// Raised when the view model finishes loading capabilities, which may happen after the map
        /// is ready.
        /// </summary>
        private void ViewModel_LayersLoaded(object sender, EventArgs e)
        {
            AddCapabilitiesToMap();
        }

        /// <summary>
        /// Runs after MapHidden cleared the map. Tile layers and every current list are drawn again
        /// from scratch.
        /// </summary>
        private void ViewModel_MapShown(object sender, EventArgs args)
        {
            AddCapabilitiesToMap();
            // ToList takes a copy, so changes to Items during the asynchronous add do not disturb
            // the loop over lists.
            var itemsToAdd = ViewModel.Items.ToList();
            AddItemsForKeys(itemsToAdd, null).DoNotAwait();
        }

        private void ViewModel_MapHidden(object sender, EventArgs args)
        {
            // Clears every drawn shape, but the cluster managers are only emptied, not removed.
            // MapShown adds all lists back.
            Map?.Clear();
            foreach (var cluster in _clusterManagers)
                cluster.Value?.ClearItems();
        }

        public override void OnDestroyView()
        {
            // Detaches exactly the handlers that OnCreateView attached, so a recreated view does
            // not receive events twice.
            _handlers.ForEach(handler => handler.RemoveHandler());
            ViewModel.ViewHandlersAttached = false;

            base.OnDestroyView();
        }

        /// <summary>
        /// Forwards the permission result to the permissions plugin so its pending request can
        /// complete, then to the base fragment.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {

            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        #region Event Handlers

        /// <summary>
        /// Runs for each frame of camera movement, so CameraMovedCommand sees a stream of
        /// positions, not just the final one.
        /// </summary>
        private void Map_CameraMove(object sender, EventArgs e)
        {
            // Point takes longitude as X and latitude as Y, the NetTopologySuite order.
            var args = new MapViewModel.CameraLocationAndZoom
            {
                CameraLocation = new Point(Map.CameraPosition.Target.Longitude, Map.CameraPosition.Target.Latitude),
                Zoom = Map.CameraPosition.Zoom
            };
            ViewModel.CameraMovedCommand.Execute(args);
        }

        /// <summary>
        /// A null event or location is ignored, so the messenger never receives empty coordinates.
        /// </summary>
        private void Map_MyLocationChange(object sender, GoogleMap.MyLocationChangeEventArgs e)
        {
            if (e?.Location == null)
                return;

            // Accuracy and speed are copied along with the position so subscribers can use the
            // full fix.
            _messenger.Publish(new MapCoordinatesMessage(this)
            {
                Coordinates = new MvxCoordinates
                {
                    Latitude = e.Location.Latitude,
                    Longitude = e.Location.Longitude,
                    Accuracy = e.Location.Accuracy,
                    Speed = e.Location.Speed
                }
            });
        }

        /// <summary>
        /// Raised by the view model when a tap hit no item. Selected lines and polygons go back to
        /// normal before the tap is tested against layers.
        /// </summary>
        private void ViewModel_ClearSelections(object sender, MapItemSelectedEventArgs e)
        {
            DeselectPolylinesAndPolygons();

            if (e.CoordinatesTapped != null)
            {
                // See if the user tapped on any layers
                ViewModel.MapTappedCommand?.Execute(new Coordinate(e.CoordinatesTapped.Longitude, e.CoordinatesTapped.Latitude));
            }
        }

        /// <summary>
        /// Tap tolerance in metres: 0.3% of the scale for the rounded zoom, capped at 21, cast to
        /// int. For example, zoom 15 gives 36111.91 * 0.003 = 108, zoom 9.6 rounds to 10 and gives
        /// 3466, and zoom 21 gives 1.
        /// </summary>
        private int TapToleranceRange()
        {
            // Math.Round uses banker's rounding, so zoom 10.5 rounds to 10 and zoom 11.5 rounds to
            // 12.
            var roundedZoom = Math.Min((int)Math.Round(Map.CameraPosition.Zoom), 21);
            return (int)(_zoomScales[roundedZoom] * 0.003);
        }

        /// <summary>
        /// Every empty-map tap is sent to the view model with a tolerance, which lets it find lines
        /// and polygons near the tap even though shapes are not clickable.
        /// </summary>
        private void Map_MapClick(object sender, GoogleMap.MapClickEventArgs e)
        {
            var toleranceRange = TapToleranceRange();
            var args = new PointAndRange
            {
                Coordinates = new MvxCoordinates
                {
                    Latitude = e.Point.Latitude,
                    Longitude = e.Point.Longitude,
                },
                ToleranceRangeMeters = toleranceRange,
            };

            // The view model decides the hit and then raises MapItemSelected or EmptySpaceTapped.
            ViewModel.MarkerOrOverlayTappedCommand.Execute(args);
        }

        /// <summary>
        /// Runs on every view-model property change. Only the named properties move the camera or
        /// change the location layer.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(MapViewModel.MinItemLat):
                case nameof(MapViewModel.MinItemLong):
                case nameof(MapViewModel.MaxItemLat):
                case nameof(MapViewModel.MaxItemLong):
                    // Each of the four bounds properties triggers its own call, so changing all
                    // four requests up to four fits. Once queued, they run in order.
                    MoveCameraToMinMaxLatLong();
                    break;
                case nameof(MapViewModel.CentreLat):
                case nameof(MapViewModel.CentreLong):
                    CentreCameraOnCentreLatLong();
                    break;
                case nameof(MapViewModel.MyLocationAllowed):
                    if (Map != null)
                        Map.MyLocationEnabled = ViewModel.MyLocationAllowed;
                    break;
            }
        }

        /// <summary>
        /// The delegates are run here due to the view height taking some time to fully work out.
        /// The map view height should be higher than 0 only when the fragment is fully inflated
        /// and the map is fully initialised.
        /// </summary>
        public void RunPostReadyActions()
        {                        
            // Both conditions must hold: a map object, and a view with a non-zero width, since
            // fitting bounds needs a laid-out map.
            if (Map == null || (this.View?.Width ?? 0) == 0)
                return;

            // Only required for redraws that require ready, so we don't need a queue
            for (int i = 0; i < _postReadyActions.Count; i++, i--)
            {
                // The loop increments and then decrements i, so i stays 0. Each pass runs the
                // first action and then removes it, and the loop ends only when the list is empty,
                // including actions appended while it runs.
                _postReadyActions[i]();
                _postReadyActions.RemoveAt(i);
            }

            // The loop already empties the list; this Clear only repeats that when the guard above
            // let the loop run.
            _postReadyActions.Clear();
        }

        /// <summary>
        /// Returns true when the caller should act now. On false, the action has already been
        /// queued and the caller must return.
        /// </summary>
        private bool RunNowOrPostReady(Action action)
        {
            // Once anything is queued, later calls queue too, even if the map is ready by then.
            // This keeps queued camera and cluster actions in the order they were requested.
            if (Map == null || (this.View?.Width ?? 0) == 0 || _postReadyActions.Count > 0)
            {
                _postReadyActions.Add(action);
                return false;
            }
            else
            {
                return true;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Queued calls pass runningFromQueue as true, so a queued zoom runs directly instead of
        /// queuing itself again.
        /// </summary>
        public void SetZoomLevel(float zoom, bool animate, bool runningFromQueue = false)
        {
            if (!runningFromQueue)
            {
                if (!RunNowOrPostReady(() => SetZoomLevel(zoom, animate, true)))
                {
                    return;
                }
            }

            // ZoomTo keeps the current target and changes only the zoom level.
            var zoomUpdate = CameraUpdateFactory.ZoomTo(zoom);

            if (animate)
                Map.AnimateCamera(zoomUpdate);
            else
                Map.MoveCamera(zoomUpdate);
        }

        /// <summary>
        /// The pan happens at once, but the zoom to 14 goes through SetZoomLevel and may be queued
        /// until the map is laid out.
        /// </summary>
        public void MoveCameraToCurrentLocation()
        {
            var location = ViewModel.CurrentCoordinates;

            if (location == null)
                return;

            Map.MoveCamera(CameraUpdateFactory.NewLatLng(new LatLng(location.Latitude, location.Longitude)));
            SetZoomLevel(14, false);
        }


        /// <summary>
        /// Falls back to fitting the item bounds when no CameraLocationAndZoom is saved or the map
        /// is not ready yet.
        /// </summary>
        public void MoveCameraToLoadedSetting()
        {
            if (ViewModel.CameraSetting is MapViewModel.CameraLocationAndZoom setting && Map != null)
            {
                // The saved Point stores longitude in X and latitude in Y, so the order is swapped
                // back for LatLng.
                Map.MoveCamera(CameraUpdateFactory.NewLatLng(new LatLng(setting.CameraLocation.Y, setting.CameraLocation.X)));
                // The zoom uses the queueing path, while the pan above is immediate.
                SetZoomLevel(setting.Zoom, false);
            }
            else
                MoveCameraToMinMaxLatLong();
        }

        /// <summary>
        /// Fits the camera to the bounding box the view model computed for its items. Nothing moves
        /// while any of the four bounds is null.
        /// </summary>
        public void MoveCameraToMinMaxLatLong(bool runningFromQueue = false)
        {
            if (!runningFromQueue)
            {
                if (!RunNowOrPostReady(() => MoveCameraToMinMaxLatLong(true)))
                    return;
            }

            if (ViewModel.MinItemLat != null && ViewModel.MinItemLong != null && ViewModel.MaxItemLat != null && ViewModel.MaxItemLong != null)
            {
                // A single point has no area to fit bounds to, so the camera just pans there.
                if (ViewModel.MinItemLat == ViewModel.MaxItemLat && ViewModel.MinItemLong == ViewModel.MaxItemLong)
                    Map.AnimateCamera(CameraUpdateFactory.NewLatLng(new LatLng(ViewModel.MinItemLat.Value, ViewModel.MinItemLong.Value)));
                else
                {
                    // The names are swapped relative to the values: the min pair is labelled
                    // northeast. LatLngBounds is given the min corner first, so a wrong corner
                    // order makes the bounds incorrect.
                    var northeast = new LatLng(ViewModel.MinItemLat.Value, ViewModel.MinItemLong.Value);
                    var southwest = new LatLng(ViewModel.MaxItemLat.Value, ViewModel.MaxItemLong.Value);
                    // The 20 is padding in pixels between the bounds and the map edges.
                    var update = CameraUpdateFactory.NewLatLngBounds(new LatLngBounds(northeast, southwest), 20);
                    Map.AnimateCamera(update);
                }

                // The camera position is read right after AnimateCamera starts, so it may still be
                // the position from before the animation.
                ViewModel.CameraMovedCommand.Execute(new MapViewModel.CameraLocationAndZoom
                {
                    CameraLocation = new Point(Map.CameraPosition.Target.Longitude, Map.CameraPosition.Target.Latitude),
                    Zoom = Map.CameraPosition.Zoom
                });
            }
        }

        /// <summary>
        /// Animates to the view model's centre point. Nothing moves when either coordinate is null.
        /// </summary>
        private void CentreCameraOnCentreLatLong(bool runningFromQueue = false)
        {
            if (!runningFromQueue)
            {
                if (!RunNowOrPostReady(() => CentreCameraOnCentreLatLong(true)))
                    return;
            }

            if (ViewModel.CentreLat != null && ViewModel.CentreLong != null)
            {
                // Follow-me keeps the zoom at 15 or closer. Otherwise the current zoom is kept.
                var zoom = ViewModel.FollowMeActive ? Math.Max(Map.CameraPosition.Zoom, 15) : Map.CameraPosition.Zoom;
                // With follow-me active, zoom 12 becomes 15 and zoom 17 stays 17. Tilt and bearing
                // are not carried over, because FromLatLngZoom is used.
                Map.AnimateCamera(CameraUpdateFactory.NewCameraPosition(CameraPosition.FromLatLngZoom(new LatLng(ViewModel.CentreLat.Value, ViewModel.CentreLong.Value), zoom)));
            }
        }

        /// <summary>
        /// Move and Reset actions are ignored here. Reset falls back on MapShown and MapHidden.
        /// </summary>
        private void Items_CollectionChanged(object sender, CancellableNotifyCollectionChangedEventArgs e)
        {
            // Changes that arrive before the map is ready are dropped here and drawn later by the
            // map-ready callback.
            if (Map == null)
                return;

            switch (e.NotifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                    // The event's own TaskCancel is passed on, so the view model can stop a
                    // removal it has superseded.
                    RemoveItemsForKeys(e.NotifyCollectionChangedEventArgs.OldItems, e.TaskCancel);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // A replace removes the old lists first and then starts drawing the new ones
                    // without waiting.
                    RemoveItemsForKeys(e.NotifyCollectionChangedEventArgs.OldItems, e.TaskCancel);
                    AddItemsForKeys(e.NotifyCollectionChangedEventArgs.NewItems, e.TaskCancel).DoNotAwait();
                    break;
                case NotifyCollectionChangedAction.Add:
                    AddItemsForKeys(e.NotifyCollectionChangedEventArgs.NewItems, e.TaskCancel).DoNotAwait();
                    break;
            }
        }

        /// <summary>
        /// Takes lists off the map key by key, dropping their cluster manager and recorded shapes.
        /// It stops as soon as the caller's token is cancelled.
        /// </summary>
        private void RemoveItemsForKeys(IList lists, TaskCancel taskCancel)
        {
            if (lists == null || (taskCancel?.Cancelled ?? false))
                return;

            foreach (var obj in lists)
            {
                if (taskCancel?.Cancelled ?? false)
                    return;

                if (obj is MapViewModel.MapList list)
                {
                    // Any add or remove still running for this key is cancelled first, so it does
                    // not draw into lists that are about to be removed.
                    ViewModel.CancelUpdateMarkers.Where(task => (string)task.Tag == list.Key).ToList().ForEach(task => task.Cancel());
                    // Cancelled tokens are taken out of the shared list, so it does not keep
                    // growing with stale entries.
                    ViewModel.CancelUpdateMarkers.RemoveAll(task => (string)task.Tag == list.Key);

                    // The token is tagged with the key, so a later add or remove for the same key
                    // can find and cancel this removal.
                    var cancelTask = new TaskCancel() { Tag = list.Key };
                    ViewModel.CancelUpdateMarkers.Add(cancelTask);

                    // cancelTask is new, so it can only be cancelled if something else cancels
                    // this key during the checks below.
                    if ((cancelTask?.Cancelled ?? false) || (taskCancel?.Cancelled ?? false))
                        return;

                    if (_clusterManagers.ContainsKey(list.Key))
                    {
                        _clusterManagers[list.Key]?.ClearItems();
                        if ((cancelTask?.Cancelled ?? false) || (taskCancel?.Cancelled ?? false))
                            return;
                        // Clustering the now-empty manager takes its cluster markers off the map
                        // before the manager is dropped.
                        _clusterManagers[list.Key]?.Cluster();

                        if ((cancelTask?.Cancelled ?? false) || (taskCancel?.Cancelled ?? false))
                            return;

                        _clusterManagers.Remove(list.Key);
                    }

                    if (_markersAndOverlays.ContainsKey(list.Key))
                    {
                        // Each recorded shape is removed from the map before the key's list itself
                        // is dropped.
                        _markersAndOverlays[list.Key].ForEach(overlay => overlay.Remove());
                        _markersAndOverlays.Remove(list.Key);
                    }

                    // The removal finished, so its token is no longer needed for cancelling.
                    ViewModel.CancelUpdateMarkers.Remove(cancelTask);
                }
            }
        }

        /// <summary>
        /// Draws each MapList in the given lists one after another. Any exception is reported
        /// through AddLogCommand and not rethrown.
        /// </summary>
        private async Task AddItemsForKeys(IList lists, TaskCancel taskCancel)
        {
            if (lists == null)
                return;

            try
            {
                // LoadingAssets is reset in the finally block, so it is cleared on success, on
                // exception, and on an early return inside the try.
                ViewModel.LoadingAssets = true;

                // The selected marker may be about to be redrawn, so its open info window is
                // closed first.
                _selectedMarker?.Marker?.HideInfoWindow();

                foreach (var obj in lists)
                {
                    if (taskCancel?.Cancelled ?? false)
                        return;

                    if (obj is MapViewModel.MapList list)
                    {
                        // Other operations on this key can cancel the draw, because
                        // RemoveItemsForKeys cancels every token tagged with the same key.
                        var cancelTask = new TaskCancel { Tag = list.Key };
                        ViewModel.CancelUpdateMarkers.Add(cancelTask);

                        // Lists are added one after another. Each list gets its own token, plus
                        // the caller's token, which may be null.
                        await AddListToMap(list, new List<TaskCancel> { cancelTask, taskCancel });
                    }
                }
            }
            catch (System.Exception ex)
            {
                ViewModel.AddLogCommand.Execute("AddItemsForKeys: " + ex.Message);
            }
            finally
            {
                ViewModel.LoadingAssets = false;
            }
        }

        /// <summary>
        /// Clustered lists go to ClusterList. Other lists draw each item directly, and point items
        /// then go into a cluster manager only if one already exists for the key.
        /// </summary>
        private async Task AddListToMap(MapViewModel.MapList list, List<TaskCancel> taskCancels = null)
        {
            try
            {
                // Records whether the list is clustered. The camera-idle show/hide logic reads
                // this to decide which lists it manages.
                _listIsClustered[list.Key] = list.Cluster;
                if (list.Cluster)
                {
                    await ClusterList(list, taskCancels);
                    return;
                }

                // Replaces any earlier entry for this key without removing those shapes from the
                // map.
                _markersAndOverlays[list.Key] = new List<IMarkerOrOverlayWithViewModel>();
                // Items with neither a LocationGeometry nor any Locations have nothing to draw and
                // are skipped.
                foreach (var viewModel in list.ItemViewModels.Where(item => item.LocationGeometry != null || !item.Locations.IsNullOrEmpty()))
                {
                    if (taskCancels?.Any(tc => tc?.Cancelled ?? false) ?? false)
                        return;

                    // Awaiting each item keeps the shapes added to this key's list in item order.
                    await AddMapItemViewModelToMap(viewModel, list.Key, taskCancels);
                }
            }
            catch (System.Exception ex)
            {
                ViewModel.AddLogCommand.Execute(
                    $"{nameof(AddListToMap)}, list key {list?.Key}, " +
                    $"list cluster {list.Cluster}, " +
                    $"list view models {list?.ItemViewModels?.Count}. {ex.Message}");
            }
        }

        /// <summary>
        /// Sends a tapped cluster item to the view model like any marker tap. Returns true when
        /// handled, and false for items that are not MarkerWithViewModel or when an exception is
        /// logged.
        /// </summary>
        public bool OnClusterItemClick(Java.Lang.Object item)
        {
            try
            {
                if (item is MarkerWithViewModel marker)
                {
                    var args = new MvxCoordinates()
                    {
                        Latitude = marker.Position.Latitude,
                        Longitude = marker.Position.Longitude,
                    };

                    // Uses the same zoom-based tolerance as map and marker taps, so all taps are
                    // judged alike.
                    var toleranceRange = TapToleranceRange();
                    ViewModel.MarkerOrOverlayTappedCommand.Execute(new PointAndRange
                    {
                        Coordinates = args,
                        ToleranceRangeMeters = toleranceRange
                    });
                    return true;
                }

                return false;
            }
            catch (System.Exception ex)
            {
                ViewModel.AddLogCommand.Execute($"{nameof(OnClusterItemClick)}, {nameof(OnClusterItemClick)} Exception: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds a manager whose renderer draws each item with the icon chosen for its view model.
        /// Every manager uses this view as its cluster-click listener.
        /// </summary>
        private ClusterManager CreateClusterManager()
        {
            var clusterManager = new ClusterManager(Context, Map);
            var clusterRenderer = new MapClusterRenderer(Context, Map, clusterManager);
            clusterRenderer.MarkerIconSetter = (Java.Lang.Object obj, MarkerOptions markerOptions) =>
            {
                if (obj is IMarkerOrOverlayWithViewModel marker)
                {
                    // Hidden items are still clustered and counted but drawn fully transparent.
                    markerOptions.SetAlpha(marker.ViewModel.Hidden ? 0 : 1);
                    // No colour is passed, so inspection items fall back to their own
                    // StatusColour.
                    SetMarkerOptionsForViewModel(markerOptions, marker.ViewModel, null);
                }
            };
            clusterManager.Renderer = clusterRenderer;
            clusterManager.SetOnClusterClickListener(this);
            return clusterManager;
        }

        /// <summary>
        /// Fills the key's cluster manager with a marker for each point location and draws
        /// non-point locations directly. It ends by clustering, unless a token was cancelled on the
        /// way.
        /// </summary>
        private async Task ClusterList(MapViewModel.MapList list, List<TaskCancel> taskCancels = null, bool runningFromQueue = false)
        {
            if (!runningFromQueue)
            {
                // Clustering needs a laid-out map, so it is queued until the view has a width. The
                // queued call skips this check.
                if(!RunNowOrPostReady(() => ClusterList(list, taskCancels, true).DoNotAwait()))
                    return;
            }

            ClusterManager clusterManager;
            if (!_clusterManagers.ContainsKey(list.Key))
            {
                clusterManager = CreateClusterManager();
                _clusterManagers[list.Key] = clusterManager;
            }
            else
            {
                // An existing manager is reused after clearing, so the same key never has two
                // renderers at once.
                _clusterManagers[list.Key].ClearItems();
                clusterManager = _clusterManagers[list.Key];
            }

            if (taskCancels?.Any(tc => tc?.Cancelled ?? false) ?? false)
                return;

            if (!_markersAndOverlays.ContainsKey(list.Key))
                _markersAndOverlays[list.Key] = new List<IMarkerOrOverlayWithViewModel>();
            else
            {
                // Shapes from an earlier draw of this key come off the map before the list is
                // refilled.
                _markersAndOverlays[list.Key].ForEach(o => o.Remove());
                _markersAndOverlays[list.Key].Clear();
            }

            if (taskCancels?.Any(tc => tc?.Cancelled ?? false) ?? false)
                return;

            foreach (var viewModel in list.ItemViewModels.Where(item => item.LocationGeometry != null || !item.Locations.IsNullOrEmpty()))
            {
                if (taskCancels?.Any(tc => tc?.Cancelled ?? false) ?? false)
                    return;

                var geometries = new List<Geometry>();
                if (!viewModel.Locations.IsNullOrEmpty())
                {
                    // All Point locations become cluster items. Non-point locations are added
                    // through AddMapItemViewModelToMap instead.
                    geometries.AddRange(viewModel.Locations.Where(l => l.Geometry is Point).Select(l => l.Geometry));
                    // At most one non-point location triggers that call. The call then draws all
                    // of the item's locations, so taking more would draw them again.
                    geometries.AddRange(viewModel.Locations.Where(l => !(l.Geometry is Point)).Take(1).Select(l => l.Geometry)); // just take the starting/anchor point
                }
                else if (viewModel.LocationGeometry is Geometry geometry)
                {
                    geometries.Add(geometry);
                }

                foreach (var geometry in geometries)
                {
                    if (geometry is Point point)
                    {
                        // A separate marker is created for each point, so one item with several
                        // point locations yields several cluster items.
                        var markerItem = new MarkerWithViewModel();
                        await markerItem.SetLocationAndViewModel(point.Coordinate, viewModel);
                        _markersAndOverlays[list.Key].Add(markerItem);

                        if (taskCancels?.Any(tc => tc?.Cancelled ?? false) ?? false)
                            return;

                        // Items are added only after the cancel check, so a cancelled run leaves
                        // recorded markers outside the cluster manager.
                        clusterManager.AddItem(markerItem);
                    }
                    else if (geometry is LineString || geometry is Polygon || geometry is MultiLineString || geometry is MultiPolygon || geometry is GeometryCollection)
                    {
                        // if not a point, add directly to the map
                        await AddMapItemViewModelToMap(viewModel, list.Key);
                    }
                }
            }

            if (taskCancels?.Any(tc => tc?.Cancelled ?? false) ?? false)
                return;

            // Cluster renders all added items at once, not one by one.
            clusterManager.Cluster();
        }

        /// <summary>
        /// Collects the item's single LocationGeometry and its Locations list, then draws each
        /// geometry in that order. It stops between geometries if any token is cancelled.
        /// </summary>
        private async Task AddMapItemViewModelToMap(IMapItemViewModel viewModel, string listKey, List<TaskCancel> taskCancels = null)
        {
            try
            {
                var locations = new List<MapLocation>();

                // Only these item types have a colour. For the others, colour stays null, and
                // shapes fall back to the colours chosen in AddPolygonOrPolylineForViewModel.
                System.Drawing.Color? colour = null;
                if (viewModel is IInspectionMapItemViewModel inspectionMapItem)
                {
                    colour = inspectionMapItem.StatusColour;
                }
                else if (viewModel is IJobMapItemViewModel jobMapItem)
                {
                    colour = jobMapItem.CapitalWorkBackColour;
                }
                else if (viewModel is CapitalWorkTaskMapItemViewModel capitalWorkTaskMapItem)
                {
                    colour = capitalWorkTaskMapItem.Colour;
                }

                // The item-level geometry carries the colour picked above. Entries from Locations
                // keep their own Colour values.
                if (viewModel.LocationGeometry != null)
                {
                    locations.Add(new MapLocation
                    {
                        Geometry = viewModel.LocationGeometry,
                        ShowMarkerOnMap = true,
                        Colour = colour
                    });
                }

                if (viewModel.Locations != null && viewModel.Locations.Count > 0)
                {
                    // The view model's own MapLocation objects are added, so changes made to them
                    // later in drawing are seen by the view model too.
                    locations.AddRange(viewModel.Locations);
                }

                // Overwrites ShowMarkerOnMap on every location, including the view model's own
                // MapLocation objects, with the item-level flag.
                locations.ForEach(l => l.ShowMarkerOnMap = viewModel.ShowMarkerOnMap);

                foreach (var location in locations)
                {
                    if (taskCancels?.Any(tc => tc?.Cancelled ?? false) ?? false)
                        return;

                    // Every geometry of the item is drawn with the item's ZIndex.
                    await AddGeometryToMap(location.Geometry, viewModel, location, listKey, taskCancels, viewModel.ZIndex);
                }
            }
            catch (System.Exception ex)
            {
                ViewModel.AddLogCommand.Execute(
                    $"{nameof(AddMapItemViewModelToMap)}, " +
                    $"viewModel marker type {viewModel?.MarkerType}, " +
                    $"list key {listKey}, " +
                    $"view model location {viewModel?.LocationGeometry?.ToText()}. {ex.Message}");
            }
        }

        /// <summary>
        /// Draws one geometry for an item and records each created shape under listKey. Geometry
        /// collections are drawn by calling this method again for each part.
        /// </summary>
        private async Task AddGeometryToMap(Geometry geometry, IMapItemViewModel viewModel, MapLocation location, string listKey, List<TaskCancel> taskCancels, float zIndex)
        {
            // The screen polygon is passed to line and polygon creation. It runs FarLeft,
            // FarRight, NearRight, NearLeft and back to FarLeft, so the ring is closed.
            var visibleRegion = Map.Projection.VisibleRegion;
            var coordinates = new Coordinate[]
            {
                LatLngToCoordinate(visibleRegion.FarLeft),
                LatLngToCoordinate(visibleRegion.FarRight),
                LatLngToCoordinate(visibleRegion.NearRight),
                LatLngToCoordinate(visibleRegion.NearLeft),
                LatLngToCoordinate(visibleRegion.FarLeft)
            };

            // The screen polygon is in longitude and latitude, because LatLngToCoordinate puts
            // longitude in X.
            var geometryFactory = new GeometryFactory();
            var screenBounds = geometryFactory.CreatePolygon(coordinates);
            // Decides whether a point goes into the cluster manager or straight onto the map. A
            // key whose entry is null counts as not clustered.
            var isClustered = _clusterManagers.ContainsKey(listKey) && _clusterManagers[listKey] != null;

            switch (geometry)
            {
                // A point becomes a marker. It goes to the cluster manager when the key has one,
                // otherwise it is placed on the map with its icon.
                case NetTopologySuite.Geometries.Point point:
                    var marker = new MarkerWithViewModel();
                    await marker.SetLocationAndViewModel(point.Coordinate, viewModel);
                    // The marker is recorded before the cancel check, so a cancelled marker stays
                    // in the list without being drawn.
                    _markersAndOverlays[listKey].Add(marker);

                    if (taskCancels?.Any(tc => tc?.Cancelled ?? false) ?? false)
                        return;

                    if (isClustered)
                    {
                        _clusterManagers[listKey].AddItem(marker);
                    }
                    else
                    {
                        // The location's colour takes priority over the item's own status colour
                        // for inspection icons.
                        SetMarkerOptionsForViewModel(marker.Options, viewModel, location.Colour);

                        if (taskCancels?.Any(tc => tc?.Cancelled ?? false) ?? false)
                            return;

                        // The location's UniqueID is passed with the marker so the marker can be
                        // matched back to its location, as HighlightLineCommand matches shapes by
                        // that id.
                        marker.AddToMap(Map, location.UniqueID);
                    }
                    break;
                case NetTopologySuite.Geometries.LineString lineString:
                    var poly = new PolylineWithViewModel();
                    // The line gets the screen bounds, minimum line zoom, clustering flag and
                    // tokens. The standard width is applied here, and colour and z-index follow in
                    // AddPolygonOrPolylineForViewModel.
                    await poly.CreateOptionsAndShape(Map, viewModel, lineString.Coordinates, _lineWidthStandard, location.UniqueID, _minZoomForLines, screenBounds, isClustered, 0f, taskCancels);
                    _markersAndOverlays[listKey].Add(poly);
                    AddPolygonOrPolylineForViewModel(viewModel, listKey, poly, location.ShowMarkerOnMap, location.Colour, zIndex);
                    break;
                // Only the outer ring's coordinates are passed, so interior rings of the polygon
                // are not given to the shape.
                case NetTopologySuite.Geometries.Polygon polygon:
                    var polygonWithViewModel = new PolygonWithViewModel();
                    await polygonWithViewModel.CreateOptionsAndShape(Map, viewModel, polygon.Shell.Coordinates, _lineWidthStandard, location.UniqueID, _minZoomForLines, screenBounds, isClustered, 0f, taskCancels);
                    _markersAndOverlays[listKey].Add(polygonWithViewModel);
                    AddPolygonOrPolylineForViewModel(viewModel, listKey, polygonWithViewModel, location.ShowMarkerOnMap, location.Colour, zIndex);
                    break;
                case NetTopologySuite.Geometries.MultiLineString multiLineString:
                    var index = 0;
                    // Parts that are not LineString are skipped. Index counts only the lines
                    // drawn, so index 0 is the first line.
                    foreach (var netLineString in multiLineString.Geometries.Where(geo => geo is NetTopologySuite.Geometries.LineString))
                    {
                        if (taskCancels?.Any(tc => tc?.Cancelled ?? false) ?? false)
                            return;

                        poly = new PolylineWithViewModel();
                        await poly.CreateOptionsAndShape(Map, viewModel, netLineString.Coordinates, _lineWidthStandard, location.UniqueID, _minZoomForLines, screenBounds, isClustered, 0f, taskCancels);
                        _markersAndOverlays[listKey].Add(poly);
                        // Only the first line of a multi-line gets the mid-point marker, so one
                        // item shows one marker.
                        AddPolygonOrPolylineForViewModel(viewModel, listKey, poly, index == 0 && location.ShowMarkerOnMap, location.Colour, zIndex);
                        index++;
                    }
                    break;
                // In NetTopologySuite, MultiPolygon and MultiPoint are GeometryCollection types,
                // so they reach this case and their parts are drawn one by one. MultiLineString
                // matched its own case above first.
                case NetTopologySuite.Geometries.GeometryCollection geometryCollection:

                    // A line with a point in the same collection gets an extra point at the line's
                    // start. The shared ShowMarkerOnMap flag is then turned off, which also
                    // changes the flag for later use of this location.
                    if (geometryCollection.Geometries.Length >= 2 )
                    {
                        // For a collection of a line and a point, the extra point is added at the
                        // first line's start only. Later lines get no copy.
                        if (geometryCollection.Geometries.Any(g => g is NetTopologySuite.Geometries.LineString) && geometryCollection.Geometries.Any(g => g is NetTopologySuite.Geometries.Point))
                        {
                            // If we have more than one, multi-line geometry with a [Mapped Start Point] or [End Point],
                            // we should display an end cap for each line, not exactly where the point is. We achieve this by copying it as a point.
                            var line = geometryCollection.Geometries.First(g => g is NetTopologySuite.Geometries.LineString) as NetTopologySuite.Geometries.LineString;
                            var geometries = geometryCollection.Geometries.ToList();
                            // The copy is appended after the original parts, so it is drawn last.
                            geometries.Add(new NetTopologySuite.Geometries.Point(line.StartPoint.Coordinate));
                            geometryCollection = new GeometryCollection(geometries.ToArray());
                            location.ShowMarkerOnMap = false;
                        }
                    }

                    // Each part is drawn recursively. Nested collections are handled the same way.
                    foreach (var geom in geometryCollection.Geometries)
                    {
                        await AddGeometryToMap(geom, viewModel, location, listKey, taskCancels, zIndex);
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets the marker's position and icon according to the geometry and view model's marker type
        /// </summary>
        /// <param name="markerOptions">The marker options to change</param>
        /// <param name="viewModel">The view model of the marker</param>
        private void SetMarkerOptionsForViewModel(MarkerOptions markerOptions, IMapItemViewModel viewModel, System.Drawing.Color? markerColour)
        {
            // Used only in the log message, to identify the item whose icon failed.
            int? viewModelId = null;

            try
            {
                // The first matching branch wins, so the order of these type checks decides which
                // icon an item gets when it matches more than one type.
                if (viewModel is JobListItemViewModel jobItem)
                {
                    viewModelId = jobItem.ID;

                    SetJobOrCapitalWorkMarkerIcon(markerOptions, jobItem);
                }
                else if (viewModel is EditJobMapItemViewModel editJobMapVm)
                {
                    markerOptions.Draggable(editJobMapVm.Draggable);

                    SetJobMarkerIcon(markerOptions, editJobMapVm.IsDisabled, editJobMapVm.ActivityMarkerText, editJobMapVm.ActivityMarkerBackColour, editJobMapVm.ActivityMarkerForeColour, editJobMapVm.JobType);
                }
                else if (viewModel is IInspectionMapItemViewModel inspectionItem)
                {
                    viewModelId = inspectionItem.InspectionID ?? inspectionItem.InspectionGroupID;
                    markerOptions.Draggable(inspectionItem.Draggable);
                    // A colour passed in from the location takes priority over the inspection's
                    // own status colour.
                    SetInspectionMarkerOptionsIcon(markerOptions, inspectionItem, markerColour ?? inspectionItem.StatusColour);

                }
                else if (viewModel is AssetMapItemViewModel assetItem)
                {
                    viewModelId = assetItem.Id;
                    markerOptions.Draggable(assetItem.Draggable);
                    SetAssetMarkerOptionsIcon(markerOptions, assetItem);
                }
                else if (viewModel is CapitalWorkMapItemViewModel capitalWorkMapItem)
                {
                    viewModelId = capitalWorkMapItem.MapId;
                    markerOptions.Draggable(capitalWorkMapItem.Draggable);
                    SetCapitalWorkMarkerOptionsIcon(markerOptions, capitalWorkMapItem.Colour);
                }
                else if (viewModel is CapitalWorkTaskMapItemViewModel capitalWorkTaskMapItem)
                {
                    viewModelId = capitalWorkTaskMapItem.MapId;
                    markerOptions.Draggable(capitalWorkTaskMapItem.Draggable);
                    SetCapitalWorkMarkerOptionsIcon(markerOptions, capitalWorkTaskMapItem.Colour);
                }
                else if (viewModel is StyledFeatureViewModel styledFeature)
                {
                    // Styled features do not set Draggable, so the options keep whatever drag
                    // setting they already had.
                    SetStyledFeatureMarkerIcon(markerOptions, styledFeature);
                }
            }
            catch (System.Exception ex)
            {
                Mvx.IoCProvider.TryResolve(out ILogService logService);
                logService?.AddServerAndLocalLog(LogLevel.Important, nameof(MapView),
                   $"{nameof(SetMarkerOptionsForViewModel)} - Failed to set marker options. " +
                   $"ViewModel: {viewModel}, " +
                   $"id: {viewModelId}, " +
                   $"Geometry: {viewModel?.LocationGeometry?.ToText()}", ex,
                   FullSyncService.LastHost);
            }
        }

        /// <summary>
        /// Redraws one item after the view model changes it. The work is posted to the UI thread,
        /// and any selection involving the item is cleared first.
        /// </summary>
        private void ViewModel_MapItemUpdated(object sender, MapItemUpdatedEventArgs e)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (!_markersAndOverlays.ContainsKey(e.ListKey))
                    return;

                var list = _markersAndOverlays[e.ListKey];
                // Every shape of the item in this list is redrawn, including each part of
                // multi-part geometries.
                var markersOrOverlays = list.Where(m => m.ViewModel == e.ViewModel).ToList();

                if (markersOrOverlays.IsNullOrEmpty())
                    return;

                if (_selectedPolylines.Any(l => l.ViewModel == e.ViewModel) || _selectedPolygons.Any(p => p.ViewModel == e.ViewModel))
                {
                    DeselectPolylinesAndPolygons();
                }

                foreach (var markerOrOverlay in markersOrOverlays)
                {
                    markerOrOverlay.Remove();
                    // Each shape is taken off the map and out of the list, so the redraw does not
                    // record duplicates.
                    list.Remove(markerOrOverlay);
                }

                // No tokens are passed, so this redraw cannot be cancelled by key.
                AddMapItemViewModelToMap(e.ViewModel, e.ListKey).DoNotAwait();
            });
        }

        /// <summary>
        /// Selects the correct drawable from the list of available drawable
        /// based on the inspection's marker type (start, end or both)
        /// </summary>
        /// <param name="options"></param>
        /// <param name="inspectionItem"></param>
        /// <param name="statusColour"></param>
        private void SetInspectionMarkerOptionsIcon(MarkerOptions options, IInspectionMapItemViewModel inspectionItem, System.Drawing.Color? statusColour)
        {
            // Normal inspection icons are cached by asset type prefix and status. Two statuses
            // that share a prefix but have different colours therefore keep the first colour drawn
            // for that key.
            var iconKey = $"{inspectionItem.AssetTypePrefix}_{(int)inspectionItem.InspectionStatus}";
            BitmapDescriptor iconDescriptor;

            switch (inspectionItem.MarkerType)
            {
                case MapMarkerType.Normal:

                    // A missing key yields null, so the icon is built and cached on first use.
                    iconDescriptor = _inspectionMarkers.ContainsKey(iconKey) ? _inspectionMarkers[iconKey] : null;

                    if (iconDescriptor == null)
                    {
                        // A null status colour becomes black inside CreateMarkerImage, and the
                        // icon shows the asset type prefix in white.
                        iconDescriptor = CreateMarkerImage(statusColour?.ToAndroidColor(), Android.Graphics.Color.White, inspectionItem.AssetTypePrefix);
                        _inspectionMarkers[iconKey] = iconDescriptor;
                    }

                    if (iconDescriptor != null)
                    {
                        // Only Normal markers are cached. Start and end markers create a new
                        // bitmap on every call.
                        options.SetIcon(_inspectionMarkers[iconKey]);
                    }

                    // Marker types other than the three handled here leave the options without a
                    // custom icon.
                    return;

                case MapMarkerType.StartPoint:
                    iconDescriptor = CreateMarkerImage(Colour.StartPoint.ToAndroidColor());
                    options.SetIcon(iconDescriptor);
                    return;

                case MapMarkerType.EndPoint:
                    iconDescriptor = CreateMarkerImage(Colour.EndPoint.ToAndroidColor());
                    options.SetIcon(iconDescriptor);
                    return;
            }
        }

        /// <summary>
        /// A colour gives a pointer icon in that colour with no text. Without a colour the red
        /// marker resource is used.
        /// </summary>
        private void SetCapitalWorkMarkerOptionsIcon(MarkerOptions options, System.Drawing.Color? colour)
        {
            if (colour != null)
            {
                var iconDescriptor = CreateMarkerImage(colour.ToAndroidColor());
                options.SetIcon(iconDescriptor);
            }
            else
            {
                SetMarkerOptionsIcon(options, Resource.Drawable.red_marker);
            }
        }

        /// <summary>
        /// Resource icons are cached by resource id and size, for example "Resource-{id}-24-32" at
        /// the default size. A failure is logged and then rethrown to the caller.
        /// </summary>
        private void SetMarkerOptionsIcon(MarkerOptions options, int resourceId, int width = 24, int height = 32)
        {
            try
            {
                var resourceKey = $"Resource-{resourceId}-{width}-{height}";
                if (_jobMarkerImages.ContainsKey(resourceKey))
                {
                    options.SetIcon(_jobMarkerImages[resourceKey]);
                    return;
                }

                // If the drawable cannot be resized, the options keep their previous icon and
                // nothing is cached.
                var scaledDrawable = DisplayHelper.ResizeDrawable(Context, resourceId, width, height);
                if (scaledDrawable == null)
                {
                    return;
                }

                _jobMarkerImages[resourceKey] = BitmapDescriptorFactory.FromBitmap(scaledDrawable);
                // This creates a second descriptor from the same bitmap instead of using the
                // cached one. Both show the same image.
                options.SetIcon(BitmapDescriptorFactory.FromBitmap(scaledDrawable));
            }
            catch (System.Exception ex)
            {
                Mvx.IoCProvider.TryResolve(out ILogService logService);
                logService?.AddServerAndLocalLog(LogLevel.Important, nameof(MapView),
                   $"{nameof(SetMarkerOptionsIcon)} - Failed to set icon. Resource id {resourceId}.", ex,
                   FullSyncService.LastHost);
                throw;
            }
        }

        private BitmapDescriptor GetCircleBitmapDescriptor(Android.Graphics.Color colour, int width = 24, int height = 24)
        {
            var drawable = AndroidX.Core.Content.ContextCompat.GetDrawable(Context, Resource.Drawable.circle_marker);

            drawable.SetColorFilter(colour, PorterDuff.Mode.SrcAtop);

            return DrawableToBitmapDescriptor(drawable, width, height);
        }

        /// <summary>
        /// Draws the drawable onto a new ARGB bitmap sized in pixels. With a multiplier of 3, a 24
        /// by 34 request gives a 72 by 102 bitmap.
        /// </summary>
        private BitmapDescriptor DrawableToBitmapDescriptor(Drawable drawable, int width, int height)
        {
            var canvas = new Canvas();
            // The bitmap is sized in pixels (dp times DpiMultiplier), so width and height here are
            // given in dp.
            var bitmap = Bitmap.CreateBitmap(DisplayHelper.DpiMultiplier * width, DisplayHelper.DpiMultiplier * height, Bitmap.Config.Argb8888);
            canvas.SetBitmap(bitmap); /* Passing the bitmap to the canvas is absolutely important */
            // The drawable's bounds cover the whole bitmap, so it is scaled to fill it.
            drawable.Bounds = new Rect(0, 0, bitmap.Width, bitmap.Height);
            drawable.Draw(canvas);
            return BitmapDescriptorFactory.FromBitmap(bitmap);
        }
        private void SetMarkerIcon(Marker marker, int resourceId, int width = 24, int height = 32)
        {
            var resourceKey = $"Resource-{resourceId}-{width}-{height}";
            if (_jobMarkerImages.ContainsKey(resourceKey))
            {
                marker.SetIcon(_jobMarkerImages[resourceKey]);
                return;
            }

            var scaledDrawable = DisplayHelper.ResizeDrawable(Context, resourceId, width, height);
            if (scaledDrawable == null)
            {
                return;
            }

            _jobMarkerImages[resourceKey] = BitmapDescriptorFactory.FromBitmap(scaledDrawable);
            marker.SetIcon(_jobMarkerImages[resourceKey]);
        }

        /// <summary>
        /// Jobs use the activity or job-type icon. Capital work uses a plain pointer in its back
        /// colour, or the red marker resource when it has none.
        /// </summary>
        private void SetJobOrCapitalWorkMarkerIcon(MarkerOptions markerOptions, JobListItemViewModel jobItem)
        {
            switch (jobItem.ItemType)
            {
                case ListItemType.Job:
                    SetJobMarkerIcon(markerOptions, jobItem.UseDisabledMapMarker, jobItem.ActivityMarkerText, jobItem.ActivityMarkerBackColour, jobItem.ActivityMarkerForeColour, jobItem.JobType);
                    break;

                case ListItemType.CapitalWork:
                    // The capital-work icon is always rebuilt. The cache entry is written but is
                    // not read here.
                    if (jobItem.CapitalWorkBackColour is System.Drawing.Color colour)
                    {
                        var pointerWithText = new PointerWithText(DisplayHelper.DpiMultiplier * 24, DisplayHelper.DpiMultiplier * 34, colour.ToAndroidColor(), Android.Graphics.Color.White, text: null);
                        var drawable = DrawableToBitmapDescriptor(pointerWithText, 24, 34);
                        var backgroundKey = "CapitalWork/" + colour.ToHexString();
                        _jobMarkerImages[backgroundKey] = drawable;
                        markerOptions.SetIcon(drawable);
                    }
                    else
                        SetMarkerOptionsIcon(markerOptions, Resource.Drawable.red_marker);
                    break;
            }
        }

        /// <summary>
        /// Picks one of three icons: the grey resource for disabled jobs, a pointer with activity
        /// text and colours, or a plain pointer in the job type's colour.
        /// </summary>
        private void SetJobMarkerIcon(MarkerOptions markerOptions, bool disabled, string activityMarkerText, string activityMarkerBackColour, string activityMarkerForeColour, JobType jobType)
        {
            if (disabled)
            {
                SetMarkerOptionsIcon(markerOptions, Resource.Drawable.marker_job_grey);
            }
            else if (activityMarkerText != null)
            {
                // A colour that fails to parse keeps the defaults set on these two lines, because
                // the catch swallows the error.
                var colour = Colour.NormeTixGreen.ToAndroidColor();
                var foreColour = Colour.White.ToAndroidColor();
                try
                {
                    // Colours are stored without the leading '#', which ParseColor needs, so it is
                    // added here.
                    colour = activityMarkerBackColour == null ? Colour.NormeTixGreen.ToAndroidColor() : Android.Graphics.Color.ParseColor("#" + activityMarkerBackColour);
                    foreColour = activityMarkerForeColour == null ? Colour.White.ToAndroidColor() : Android.Graphics.Color.ParseColor("#" + activityMarkerForeColour);
                }
                catch (System.Exception) { }

                var iconText = activityMarkerText;
                // Icons with text are cached by text plus both raw colour strings, so the same
                // label in different colours gets separate entries.
                var backgroundKey = $"{iconText}/{activityMarkerBackColour}/{activityMarkerForeColour}";

                // A cached icon for the same text and colour strings is reused without drawing a
                // new bitmap.
                if (_jobMarkerImages.ContainsKey(backgroundKey))
                {
                    var bitmapDescriptor = _jobMarkerImages[backgroundKey];
                    markerOptions.SetIcon(bitmapDescriptor);
                }
                else
                {
                    // The pointer is built at pixel size, then drawn into a bitmap of the same
                    // size through DrawableToBitmapDescriptor.
                    var pointerWithText = new PointerWithText(DisplayHelper.DpiMultiplier * 24, DisplayHelper.DpiMultiplier * 34, colour, foreColour, text: iconText);
                    var drawable = DrawableToBitmapDescriptor(pointerWithText, 24, 34);
                    _jobMarkerImages[backgroundKey] = drawable;
                    markerOptions.SetIcon(drawable);
                }
            }
            else
            {
                // A bad jobType.Colour makes ParseColor throw. The exception reaches the catch in
                // SetMarkerOptionsForViewModel, and the marker is left without an icon.
                var colourString = jobType.Colour.TrimStart('#');
                // The '#' is trimmed first, so both "#FF0000" and "FF0000" parse as "#FF0000".
                var colour = Android.Graphics.Color.ParseColor("#" + colourString);
                var pointerWithText = new PointerWithText(DisplayHelper.DpiMultiplier * 24, DisplayHelper.DpiMultiplier * 34, colour, Android.Graphics.Color.White, text: null);
                var drawable = DrawableToBitmapDescriptor(pointerWithText, 24, 34);
                var backgroundKey = $"ActivityType_{jobType.ActivityType} ";
                _jobMarkerImages[backgroundKey] = drawable;
                markerOptions.SetIcon(drawable);
            }
        }

        /// <summary>
        /// Styled features without a name share a cached icon per colour. A named feature gets a
        /// wider bitmap with its label, rebuilt every time.
        /// </summary>
        private void SetStyledFeatureMarkerIcon(MarkerOptions markerOptions, StyledFeatureViewModel styledFeature)
        {
            // Features without a main styling colour are drawn in the default green.
            var markerColour = styledFeature.MainStylingColour ?? Colour.NormeTixGreen;
            var cacheId = markerColour.ToHexString();

            // Width and height are in dp. DrawableToBitmapDescriptor multiplies them into pixels,
            // and the anchor below divides by them.
            int width = 24;
            int height = 34;

            // The cache is used only for features without a name, because named icons include
            // their label and depend on it.
            if (_customMapLayerMarkerImages.ContainsKey(cacheId) && string.IsNullOrWhiteSpace(styledFeature.FeatureName))
            {
                var bitmapDescriptor = _customMapLayerMarkerImages[cacheId];
                markerOptions.SetIcon(bitmapDescriptor);
            }
            else
            {
                // Create a new bitmap, accounting for any text...
                int? textWidth = null;
                if (!string.IsNullOrWhiteSpace(styledFeature.FeatureName))
                {
                    // A name widens the canvas by 150 dp and sets the height to 50 dp, both in
                    // pixels. This mixes units with the dp values that DrawableToBitmapDescriptor
                    // multiplies again.
                    textWidth = 150 * DisplayHelper.DpiMultiplier;
                    var textHeight = 50 * DisplayHelper.DpiMultiplier;
                    width = width + textWidth.Value;
                    height = textHeight;
                }

                var pointerWithText = new PointerWithText(DisplayHelper.DpiMultiplier * 24, DisplayHelper.DpiMultiplier * 34, markerColour.ToAndroidColor(), Android.Graphics.Color.Black, null, 4, true, styledFeature.FeatureName, textWidth);
                var drawable = DrawableToBitmapDescriptor(pointerWithText, width, height);

                // Only unnamed icons are cached, since named ones depend on the label.
                if (textWidth == null)
                    _customMapLayerMarkerImages[cacheId] = drawable;
                markerOptions.SetIcon(drawable);
            }

            // The anchor sits at the pointer tip, 12 dp across and 34 dp down, as a fraction of
            // the canvas. For an unnamed feature that is 12/24 = 0.5 and 34/34 = 1.
            markerOptions.Anchor(12f / (float)width, 34f / (float)height);
        }

        /// <summary>
        /// Builds a 24 by 34 dp pointer icon. A null fill becomes black and null text colour
        /// becomes white.
        /// </summary>
        private BitmapDescriptor CreateMarkerImage(Android.Graphics.Color? color, Android.Graphics.Color? textColour, string text)
        {
            var width = DisplayHelper.DpiMultiplier * 24;
            var height = DisplayHelper.DpiMultiplier * 34;


            var pointerWithText = new PointerWithText(width, height, color ?? Android.Graphics.Color.Black, textColour ?? Android.Graphics.Color.White, text, 6);
            return DrawableToBitmapDescriptor(pointerWithText, 24, 34);
        }
        /// <summary>
        /// The one-argument form draws a pointer with no label, used for start and end markers.
        /// </summary>
        private BitmapDescriptor CreateMarkerImage(Android.Graphics.Color? color)
        {
            return CreateMarkerImage(color, Android.Graphics.Color.White, string.Empty);
        }

        /// <summary>
        /// Normal asset markers are coloured by condition or asset type and cached. Start and end
        /// markers use fixed colours and are built each time.
        /// </summary>
        private void SetAssetMarkerOptionsIcon(MarkerOptions options, AssetMapItemViewModel assetItem)
        {
            switch (assetItem.MarkerType)
            {
                case MapMarkerType.Normal:
                    // Conditional colours override the asset type colours, one by one, so a
                    // conditional background can pair with the asset type's foreground.
                    var colour = assetItem.ConditionalBackgroundColour ?? assetItem.AssetTypeBackgroundColour;
                    var textColour = assetItem.ConditionalForegroundColour ?? assetItem.AssetTypeForegroundColour;
                    // A null colour leaves its part of the key empty, so only a background of
                    // 112233 gives "BG112233_FG".
                    var conditionKey = $"BG{colour?.ToHexString()}_FG{textColour?.ToHexString()}";
                    var useConditionalCache = false;

                    BitmapDescriptor iconDescriptor;

                    // Icons with conditional colours are cached by colour pair. Plain icons are
                    // cached by asset type id. The two caches never share entries.
                    if (assetItem.ConditionalBackgroundColour != null || assetItem.ConditionalForegroundColour != null)
                    {
                        iconDescriptor = _conditionalMarkers.ContainsKey(conditionKey) ? _conditionalMarkers[conditionKey] : null;
                        useConditionalCache = true;
                    }
                    else
                    {
                        iconDescriptor = _assetTypeMarkers.ContainsKey(assetItem.AssetTypeId) ? _assetTypeMarkers[assetItem.AssetTypeId] : null;
                    }

                    if (iconDescriptor == null)
                    {
                        // Without any background colour, the icon is a black pointer with no
                        // prefix text.
                        iconDescriptor = colour == null
                            ? CreateMarkerImage(Android.Graphics.Color.Black, Android.Graphics.Color.White, null)
                            : CreateMarkerImage(colour.ToAndroidColor(), textColour == null ? null : textColour.ToAndroidColor(), assetItem.AssetTypePrefix);
                    }

                    options.SetIcon(iconDescriptor);

                    // A descriptor is stored only the first time for its key. Later calls read it
                    // back at the lookup above.
                    if (useConditionalCache && !_conditionalMarkers.ContainsKey(conditionKey))
                        _conditionalMarkers[conditionKey] = iconDescriptor;
                    else if (!useConditionalCache && !_assetTypeMarkers.ContainsKey(assetItem.AssetTypeId))
                        _assetTypeMarkers[assetItem.AssetTypeId] = iconDescriptor;

                    return;
                case MapMarkerType.StartPoint:
                    iconDescriptor = CreateMarkerImage(Colour.StartPoint.ToAndroidColor());
                    options.SetIcon(iconDescriptor);
                    return;
                case MapMarkerType.EndPoint:
                    iconDescriptor = CreateMarkerImage(Colour.EndPoint.ToAndroidColor());
                    options.SetIcon(iconDescriptor);
                    return;
            }
        }

        /// <summary>
        /// Sets a line or polygon's colour and z-index from its item type and records that colour
        /// as the unselected colour. It can add a mid-point marker, and for clustered lists below
        /// the line zoom it takes the shape off the map.
        /// </summary>
        private void AddPolygonOrPolylineForViewModel(IMapItemViewModel viewModel, string listKey, IPolygonOrPolylineWithViewModel poly, bool addMarkerToLine, System.Drawing.Color? colour = null, float zIndex = 0)
        {
            // Shapes are not clickable, so a tap on a line reaches Map_MapClick, which sends the
            // point and tolerance to the view model.
            poly.Clickable = false;
            poly.ZIndex = zIndex;

            switch (viewModel)
            {
                // Only the first matching case sets the colour. Item types not listed keep the
                // shape's existing stroke colour.
                case BasicMapItemViewModel basicItem:
                    poly.StrokeColour = basicItem.Colour.HasValue ? basicItem.Colour.Value.ToAndroidColor() : Android.Graphics.Color.Black;
                    break;
                case IInspectionMapItemViewModel _:
                case IJobMapItemViewModel _:
                case CapitalWorkTaskMapItemViewModel _:
                    poly.StrokeColour = (colour ?? Colour.Black).ToAndroidColor();
                    break;

                // An asset with neither colour keeps the stroke colour the shape already had.
                case AssetMapItemViewModel assetItem:
                    if (assetItem.AssetTypeBackgroundColour != null || assetItem.ConditionalBackgroundColour != null)
                    {
                        var assetColour = assetItem.ConditionalBackgroundColour ?? assetItem.AssetTypeBackgroundColour;
                        poly.StrokeColour = assetColour.Value.ToAndroidColor();
                    }
                    break;
                case StyledFeatureViewModel styledFeatureVm:
                    poly.StrokeColour = (colour ?? styledFeatureVm.MainStylingColour ?? Colour.NormeTixGreen).ToAndroidColor();
                    break;
                case EditJobMapItemViewModel _:
                    poly.StrokeColour = Colour.NormeTixGreen.ToAndroidColor();
                    break;
            }

            // Records the base colour so UnselectOverlays can restore it after the green selection
            // colour.
            poly.UnselectedColour = poly.StrokeColour;

            if (addMarkerToLine && poly.MidPoint != null)
            {
                // MidPoint holds longitude in X and latitude in Y, so they are swapped for LatLng.
                var latLongMidPoint = new LatLng(poly.MidPoint.Y, poly.MidPoint.X);
                var midPointMarker = new MarkerOptions();
                midPointMarker.SetPosition(latLongMidPoint);
                // Disposing the LatLng after SetPosition assumes the options keep their own copy
                // of the position.
                latLongMidPoint.Dispose();

                // TryGetValue leaves clusterManager null for missing keys, and a key whose value
                // is null is also treated as not clustered.
                _clusterManagers.TryGetValue(listKey, out var clusterManager);
                if (clusterManager != null)
                {
                    var clusterItem = new MarkerWithViewModel();
                    // The mid-point item is recorded under the same key and clustered with the
                    // list's other markers.
                    clusterItem.SetLocationAndViewModelNonAwaited(poly.MidPoint, viewModel);
                    _markersAndOverlays[listKey].Add(clusterItem);
                    clusterManager.AddItem(clusterItem);
                }
                else
                {
                    // Only job and inspection list items get a custom mid-point icon. Other types
                    // use the default marker icon.
                    if (viewModel is JobListItemViewModel jobItem)
                    {
                        SetJobOrCapitalWorkMarkerIcon(midPointMarker, jobItem);
                    }
                    else if (viewModel is InspectionListItemViewModel inspectionItem)
                    {
                        SetInspectionMarkerOptionsIcon(midPointMarker, inspectionItem, colour);
                    }
                    // The marker is attached to the shape with the shape's UniqueID, so selection
                    // can use polyline.Marker as the shape's position.
                    poly.AddMarkerToMap(Map, midPointMarker, poly.UniqueID);
                }
            }

            // Below zoom 9, shapes in clustered lists are taken off the map. Items with a
            // mid-point marker keep only that marker.
            if (Map.CameraPosition.Zoom < _minZoomForLines && _clusterManagers.ContainsKey(listKey) && _clusterManagers[listKey] != null && poly.Map != null)
            {
                poly.RemoveShapeOnly();
            }
        }

        private void Map_MarkerDragStart(object sender, GoogleMap.MarkerDragStartEventArgs e)
        {
            // The marker is half transparent while it is dragged. DragEnd restores full opacity.
            e.Marker.Alpha = 0.5F;
        }

        /// <summary>
        /// Sends the new position to ItemDraggedCommand as longitude and latitude. The view model
        /// is null when the marker's tag is not a MarkerWithViewModel.
        /// </summary>
        private void Map_MarkerDragEnd(object sender, GoogleMap.MarkerDragEndEventArgs e)
        {
            IMapItemViewModel viewModel = null;
            if (e.Marker.Tag is MarkerWithViewModel markerTag)
            {
                viewModel = markerTag.ViewModel;
            }

            e.Marker.Alpha = 1;
            ViewModel.ItemDraggedCommand.Execute(new MarkerDraggedCommandArguments
            {
                ViewModel = viewModel,
                Coordinate = new Coordinate(e.Marker.Position.Longitude, e.Marker.Position.Latitude)
            });
        }

        /// <summary>
        /// Only job, asset, inspection and capital-work-task items open on an info-window click.
        /// Other tags do nothing.
        /// </summary>
        private void Map_InfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            IMapItemViewModel viewModel = null;
            if (e.Marker.Tag is IMarkerOrOverlayWithViewModel markerTag)
            {
                viewModel = markerTag.ViewModel;
            }

            switch (viewModel)
            {
                case JobListItemViewModel jobItem:
                    ViewModel.ItemSelectedCommand.Execute(new ItemSelectedCommandArguments { OpenViewModel = jobItem });
                    break;
                case AssetMapItemViewModel assetItem:
                    ViewModel.ItemSelectedCommand.Execute(new ItemSelectedCommandArguments { OpenViewModel = assetItem });
                    break;
                case InspectionListItemViewModel inspectionItem:
                    ViewModel.ItemSelectedCommand.Execute(new ItemSelectedCommandArguments { OpenViewModel = inspectionItem });
                    break;
                case CapitalWorkTaskMapItemViewModel capitalWorkTaskMapItemViewModel:
                    ViewModel.ItemSelectedCommand.Execute(new ItemSelectedCommandArguments { OpenViewModel = capitalWorkTaskMapItemViewModel });
                    break;
            }
        }

        /// <summary>
        /// Uses the shape's own marker if it has one. Otherwise it picks the nearest marker with
        /// the same view model across all lists, or null if there is none.
        /// </summary>
        private Marker FindNearestMarkerForItem(IPolygonOrPolylineWithViewModel overlay, LatLng middle)
        {
            Marker marker = null;
            var minDistance = double.MaxValue;

            if (overlay.Marker != null)
                return overlay.Marker;

            foreach (var mapList in _markersAndOverlays)
            {
                foreach (var shape in mapList.Value)
                {
                    if (shape.Marker != null && overlay.ViewModel == shape.ViewModel)
                    {
                        var distance = Location.CalculateDistance(middle.Latitude, middle.Longitude, shape.Marker.Position.Latitude, shape.Marker.Position.Longitude, DistanceUnits.Kilometers);

                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            marker = shape.Marker;
                        }
                    }
                }
            }

            return marker;
        }

        /// <summary>
        /// Marker taps go through the same tolerance search as map taps, so the view model decides
        /// which item was hit.
        /// </summary>
        private void Map_MarkerClick(object sender, GoogleMap.MarkerClickEventArgs e)
        {
            var args = new MvxCoordinates()
            {
                Latitude = e.Marker.Position.Latitude,
                Longitude = e.Marker.Position.Longitude,
            };

            var toleranceRange = TapToleranceRange();
            ViewModel.MarkerOrOverlayTappedCommand.Execute(new PointAndRange
            {
                Coordinates = args,
                ToleranceRangeMeters = toleranceRange
            });
        }

        /// <summary>
        /// Opens the info window or tap action for the chosen shape and centres the camera on the
        /// tapped point. A null overlay still gets the hidden marker, with no view model.
        /// </summary>
        private async Task SetMarkerSelected(LatLng latLng, IMarkerOrOverlayWithViewModel overlay)
        {
            // Start and end markers cannot be selected. They only mark the ends of a line.
            if (overlay?.ViewModel?.MarkerType == MapMarkerType.StartPoint
                || overlay?.ViewModel?.MarkerType == MapMarkerType.EndPoint)
            {
                return;
            }

            _hiddenMarker?.Remove();
            // A marker with a 1x1 transparent icon gives shapes without a marker somewhere to
            // anchor the info window at the tapped point. Only one exists at a time.
            var blankIcon = BitmapDescriptorFactory.FromBitmap(Bitmap.CreateBitmap(1, 1, Bitmap.Config.Alpha8));
            // The hidden marker is recreated on every selection, so its position always matches
            // the latest tap.
            _hiddenMarker = new MarkerWithViewModel();
            // Coordinate takes longitude first, matching the NetTopologySuite order used
            // throughout.
            await _hiddenMarker.SetLocationAndViewModel(new Coordinate(latLng.Longitude, latLng.Latitude), overlay?.ViewModel);
            _hiddenMarker.AddToMap(Map);
            // The tag lets its info window show, and open, the shape's item.
            _hiddenMarker.Marker.Tag = _hiddenMarker;
            _hiddenMarker.Marker.SetIcon(blankIcon);

            // The new camera keeps the current zoom, tilt and bearing and changes only the target.
            var newCameraPosition = new CameraPosition(latLng, Map.CameraPosition.Zoom, Map.CameraPosition.Tilt, Map.CameraPosition.Bearing);
            var newCoordinates = newCameraPosition.Target;
            var currentCoordinates = Map.CameraPosition.Target;
            var centreOnViewModel = true;
            // The checks run in priority order: a custom tap action, then opening an asset
            // location, then the shape's own marker, then the hidden marker.
            if (overlay?.ViewModel?.TapActionAsync is Func<Task> action)
            {
                await action();
            }
            else if (overlay?.ViewModel is AssetLocationListItemViewModel asset)
            {
                ViewModel.ItemSelectedCommand.Execute(new ItemSelectedCommandArguments { OpenViewModel = asset });
                // Opening the asset location replaces the info window, so the camera is not
                // re-centred.
                centreOnViewModel = false;
            }
            else if (overlay?.Marker != null)
            {
                overlay.Marker.ShowInfoWindow();
                _selectedMarker = overlay;
            }
            else
            {
                _hiddenMarker.Marker.ShowInfoWindow();
                _selectedMarker = _hiddenMarker;
            }


            if (centreOnViewModel)
            {
                // The camera pans only if the target moved more than 0.0001 degrees in latitude or
                // longitude, about 11 m of latitude. This avoids a needless animation when the
                // item is already centred.
                const double TOLERANCE = 0.0001;

                if ((Math.Abs(currentCoordinates.Latitude - newCoordinates.Latitude) > TOLERANCE
                    || Math.Abs(currentCoordinates.Longitude - newCoordinates.Longitude) > TOLERANCE))
                {
                    Map.AnimateCamera(CameraUpdateFactory.NewCameraPosition(newCameraPosition));
                }
            }
        }       

        private void SetSatelliteView()
        {
            // The ?? operator binds tighter than ?:, so a null view model or flag gives the normal
            // map type.
            Map.MapType = ViewModel?.SatelliteViewActive ?? false ? GoogleMap.MapTypeSatellite : GoogleMap.MapTypeNormal;
        }

        /// <summary>
        /// Converts the tapped coordinates to LatLng and starts the selection without waiting for
        /// it.
        /// </summary>
        public void ViewModel_MapItemSelected(object sender, MapItemSelectedEventArgs args)
        {
            SelectItemsWithViewModel(args.SelectedMapItem, new LatLng(args.CoordinatesTapped.Latitude, args.CoordinatesTapped.Longitude)).DoNotAwait();
        }

        /// <summary>
        /// A highlighted line that is also selected keeps its wider width, so clearing the
        /// highlight does not undo a selection.
        /// </summary>
        private void UnhighlightLines()
        {
            foreach (var polyline in _highlightedPolylines)
            {
                if (!_selectedPolylines.Any(p => p.UniqueID == polyline.UniqueID))
                    polyline.Polyline.Width = _lineWidthStandard;
            }
            _highlightedPolylines = new List<PolylineWithViewModel>();
        }

        /// <summary>
        /// Only polylines are highlighted. Markers and polygons in the list are ignored.
        /// </summary>
        private void HighlightLines(List<IMarkerOrOverlayWithViewModel> lines)
        {
            foreach (var markerOrLine in lines)
            {
                if (markerOrLine is PolylineWithViewModel line)
                {
                    _highlightedPolylines.Add(line);
                    line.Polyline.Width = _lineWidthSelected;
                }
            }
        }

        /// <summary>
        /// Only polylines get their colour back. Polygons and markers in the list are left
        /// unchanged.
        /// </summary>
        private void UnselectOverlays(List<IMarkerOrOverlayWithViewModel> overlays)
        {
            foreach (var markerOrLine in overlays)
            {
                if (markerOrLine is PolylineWithViewModel line)
                {
                    line.StrokeColour = line.UnselectedColour;
                }
            }
        }

        /// <summary>
        /// Selection is shown by turning lines green. UnselectOverlays restores the recorded base
        /// colour.
        /// </summary>
        private void SelectOverlays(List<IMarkerOrOverlayWithViewModel> overlays)
        {
            foreach (var markerOrLine in overlays)
            {
                if (markerOrLine is PolylineWithViewModel line)
                {
                    line.StrokeColour = Colour.NormeTixGreen.ToAndroidColor();
                }
            }
        }

        /// <summary>
        /// Resets every selected line and polygon to standard width and z-index 0, skipping those
        /// whose native shape is null.
        /// </summary>
        private void DeselectPolylinesAndPolygons()
        {
            foreach (var polyline in _selectedPolylines)
            {
                if (polyline.Polyline != null)
                {
                    polyline.Polyline.Width = _lineWidthStandard;
                    polyline.Polyline.ZIndex = 0;
                }
            }

            _selectedPolylines = new List<PolylineWithViewModel>();

            foreach (var polygon in _selectedPolygons)
            {
                if (polygon.Polygon != null)
                {
                    polygon.Polygon.StrokeWidth = _lineWidthStandard;
                    polygon.Polygon.ZIndex = 0;
                }
            }

            _selectedPolygons = new List<PolygonWithViewModel>();
        }

        /// <summary>
        /// Highlights every shape of mainItem across all lists and finds the one whose reference
        /// point is nearest the tap. For example, a line with its marker 0.2 km away beats a
        /// polygon whose first vertex is 0.5 km away.
        /// </summary>
        private async Task SelectItemsWithViewModel(IMapItemViewModel mainItem, LatLng coordinates)
        {
            DeselectPolylinesAndPolygons();

            IMarkerOrOverlayWithViewModel closestItem = null;
            var minDistance = double.MaxValue;
            foreach (var mapList in _markersAndOverlays)
            {
                foreach (var shape in mapList.Value)
                {
                    if (shape.ViewModel == mainItem)
                    {
                        LatLng middle = null;

                        if (shape is MarkerWithViewModel marker)
                        {
                            middle = marker.Position;
                        }
                        else if (shape is PolylineWithViewModel polyline)
                        {
                            var polyLine = polyline.Polyline;
                            if (polyLine != null)
                            {
                                // Every shape of the item is highlighted, but only the one whose
                                // centre is nearest the tap is passed on for the info window.
                                polyLine.Width = _lineWidthSelected;
                                polyLine.ZIndex = 100;
                            }

                            if (polyline.Marker != null)
                            {
                                middle = polyline.Marker.Position;
                            }
                            else
                            {
                                middle = polyline.MidPoint != null ? new LatLng(polyline.MidPoint.Y, polyline.MidPoint.X) : null;
                                if (middle == null)
                                    middle = polyline.Polyline?.Points[polyline.Polyline.Points.Count / 2];
                            }

                            _selectedPolylines.Add(polyline);
                        }
                        else if (shape is PolygonWithViewModel polygon)
                        {
                            polygon.Polygon.StrokeWidth = _lineWidthSelected;
                            polygon.Polygon.ZIndex = 100;

                            if (polygon.Marker != null)
                            {
                                middle = polygon.Marker.Position;
                            }
                            else
                            {
                                // Polygons without a marker are measured from their first vertex,
                                // not their centre.
                                middle = polygon.Polygon.Points[0];
                            }
                            _selectedPolygons.Add(polygon);
                        }

                        if (middle != null)
                        {
                            // Distances are great-circle kilometres between the tap and each
                            // reference point.
                            var distance = Location.CalculateDistance(coordinates.Latitude, coordinates.Longitude, middle.Latitude, middle.Longitude, DistanceUnits.Kilometers);
                            if (distance < minDistance)
                            {
                                minDistance = distance;
                                closestItem = shape;
                            }
                        }
                    }
                }
            }

            // When nothing matched, closestItem is null and only the hidden marker is placed.
            await SetMarkerSelected(coordinates, closestItem);
        }

        /// <summary>
        /// Returning false leaves a cluster click unhandled here.
        /// </summary>
        public bool OnClusterClick(ICluster p0)
        {
            return false;
        }

        public void OnClusterInfoWindowClick(ICluster p0)
        {}

        public void OnClusterItemInfoWindowClick(Java.Lang.Object p0)
        {}

        /// <summary>
        /// Null until the map-ready callback sets it. Many methods check it before touching the
        /// map.
        /// </summary>
        public GoogleMap Map { get; private set; }

        /// <summary>
        /// Re-clustering runs first, then shapes in clustered lists are shown or hidden for the new
        /// view before the view model reloads assets.
        /// </summary>
        public async void OnCameraIdle()
        {
            foreach (var cluster in _clusterManagers)
            {
                // A null cluster manager entry would throw here. SelectViewModelCommand only sets
                // an entry to null briefly before replacing it.
                cluster.Value.Cluster();
            }

            var visibleRegion = Map.Projection.VisibleRegion;
            var coordinates = new Coordinate[]
            {
                LatLngToCoordinate(visibleRegion.FarLeft),
                LatLngToCoordinate(visibleRegion.FarRight),
                LatLngToCoordinate(visibleRegion.NearRight),
                LatLngToCoordinate(visibleRegion.NearLeft),
                LatLngToCoordinate(visibleRegion.FarLeft)
            };

            var geometryFactory = new GeometryFactory();
            var newBounds = geometryFactory.CreatePolygon(coordinates);

            ShowHideMarkersAndOverlays(newBounds);
            // The view model keeps the visible region as a NetTopologySuite polygon for its own
            // queries.
            ViewModel.CurrentBounds = newBounds;

            // The selection is captured before the await, so a cluster item that was re-rendered
            // can be reselected at its position afterwards.
            var selectedMarker = _selectedMarker as MarkerWithViewModel;

            // ShowAssets may redraw clustered lists, which is why the selected marker was captured
            // before this call.
            await ViewModel.ShowAssets(false, false, null);

            if (selectedMarker?.ViewModel is AssetListItemViewModel vmForSelectedClusterItem)
            {
                // Reselecting goes through the same path as a view-model selection, using the
                // marker's last known position as the tap point.
                ViewModel_MapItemSelected(vmForSelectedClusterItem, new MapItemSelectedEventArgs
                {
                    SelectedMapItem = vmForSelectedClusterItem,
                    CoordinatesTapped = new MvxCoordinates
                    {
                        Latitude = selectedMarker.Position.Latitude,
                        Longitude = selectedMarker.Position.Longitude
                    }
                });
            }
        }

        /// <summary>
        /// NetTopologySuite coordinates take X as longitude and Y as latitude.
        /// </summary>
        private NetTopologySuite.Geometries.Coordinate LatLngToCoordinate(LatLng latLng)
        {
            return new NetTopologySuite.Geometries.Coordinate(latLng.Longitude, latLng.Latitude);
        }

        /// <summary>
        /// Starts a new show/hide pass for the given bounds. Below the line zoom it removes shapes
        /// from clustered lists, otherwise it shows or hides them by bounds.
        /// </summary>
        private void ShowHideMarkersAndOverlays(NetTopologySuite.Geometries.Polygon bounds)
        {
            var taskCancel = new TaskCancel();
            // Starting a new pass cancels the previous one, so only the latest camera position
            // finishes showing and hiding shapes.
            lock (_cancelShowItemsOnCameraLock)
            {
                _cancelShowItemsOnCamera?.Cancel();
                _cancelShowItemsOnCamera = taskCancel;
            }
            // This checks whether another pass cancelled this token between the swap above and
            // this line.
            if (taskCancel.Cancelled)
                return;

            if (Map.CameraPosition.Zoom < _minZoomForLines)
            {
                RemoveAllMarkersAndOverlays(taskCancel);
            }
            else
            {
                ShowHideMarkersAndOverlaysAccordingToBounds(bounds, taskCancel);       
            }
        }

        /// <summary>
        /// Collects the shapes first and removes them afterwards, checking the token after each
        /// list and after each removal.
        /// </summary>
        private void RemoveAllMarkersAndOverlays(TaskCancel taskCancel)
        {
            var overlaysToRemove = new List<IMarkerOrOverlayWithViewModel>();
            foreach (var markerOrOverlayKey in _markersAndOverlays.Keys)
            {
                if (_listIsClustered.ContainsKey(markerOrOverlayKey) && _listIsClustered[markerOrOverlayKey])
                {
                    // Below the line zoom, everything drawn in clustered lists is removed, except
                    // styled features whose first location is a polygon.
                    overlaysToRemove.AddRange(_markersAndOverlays[markerOrOverlayKey].Where(ml => ml.Map != null && !(ml.ViewModel is StyledFeatureViewModel fr 
                                                                                                                            && !fr.Locations.IsNullOrEmpty() 
                                                                                                                            && fr.Locations[0].Geometry is NetTopologySuite.Geometries.Polygon)).ToList());
                    if (taskCancel.Cancelled)
                    {
                        return;
                    }
                }
            }

            foreach (var markerOrOverlay in overlaysToRemove)
            {
                markerOrOverlay.Remove();

                if (taskCancel.Cancelled)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// For clustered lists, shapes whose item has no geometry inside the bounds are removed,
        /// and shapes of items with geometry inside are re-added.
        /// </summary>
        private void ShowHideMarkersAndOverlaysAccordingToBounds(NetTopologySuite.Geometries.Polygon bounds, TaskCancel taskCancel)
        {
            try
            {
                var overlaysToRemoveFromMap = new List<IMarkerOrOverlayWithViewModel>();
                var overlaysToAddToMap = new List<IMarkerOrOverlayWithViewModel>();

                foreach (var markerOrOverlayKey in _markersAndOverlays.Keys)
                {
                    if (_listIsClustered.ContainsKey(markerOrOverlayKey) && _listIsClustered[markerOrOverlayKey])
                    {
                        overlaysToRemoveFromMap.AddRange(_markersAndOverlays[markerOrOverlayKey].Where(m => (m.ViewModel.LocationGeometry != null && !bounds.Intersects(m.ViewModel.LocationGeometry)) ||
                                                            (!m.ViewModel.Locations.IsNullOrEmpty() && !m.ViewModel.Locations.Any(ml => ml.Geometry != null && bounds.Intersects(ml.Geometry)))).ToList());
                        overlaysToAddToMap.AddRange(_markersAndOverlays[markerOrOverlayKey].Where(m => (m.ViewModel.LocationGeometry != null && bounds.Intersects(m.ViewModel.LocationGeometry)) ||
                                                            (!m.ViewModel.Locations.IsNullOrEmpty() && m.ViewModel.Locations.Any(ml => ml.Geometry != null && bounds.Intersects(ml.Geometry)))).ToList());

                        if (taskCancel.Cancelled)
                        {
                            return;
                        }
                    }
                }

                // Only shapes still on the map are removed, so repeated passes do not remove
                // twice.
                foreach (var markerOrOverlay in overlaysToRemoveFromMap.Where(ml => ml.Map != null))
                {
                    markerOrOverlay.Remove();

                    if (taskCancel.Cancelled)
                    {
                        return;
                    }
                }

                foreach (var markerOrOverlay in overlaysToAddToMap.Where(ml => ml.Map == null))
                {
                    // Only lines and polygons are re-added here. Point markers come back through
                    // the cluster manager.
                    if (markerOrOverlay is PolylineWithViewModel || markerOrOverlay is PolygonWithViewModel)
                        markerOrOverlay.AddToMap(Map);

                    if (taskCancel.Cancelled)
                    {
                        return;
                    }
                }
            }
            catch (System.Exception ex)
            {
                ViewModel.AddLogCommand.Execute($"ShowHideMarkersAndOverlaysAccordingToBounds failed with {ex.Message}");
            }
        }

        #endregion

        /// <summary>
        /// Supplies bound content views for marker info windows, picking a layout from the view
        /// model type found in the marker's tag.
        /// </summary>
        private class MapInfoWindowAdapter : Java.Lang.Object, GoogleMap.IInfoWindowAdapter
        {
            private readonly Android.Content.Context _context;
            public MapInfoWindowAdapter(Android.Content.Context context)
            {
                _context = context;
            }

            /// <summary>
            /// Returning null for other types lets the map show its default title and snippet
            /// content.
            /// </summary>
            public View GetInfoContents(Marker marker)
            {
                IMapItemViewModel viewModel = null;
                if (marker.Tag is IMarkerOrOverlayWithViewModel markerTag)
                {
                    viewModel = markerTag.ViewModel;
                }

                return viewModel switch
                {
                    JobListItemViewModel jobItem => JobInfoWindow(jobItem),
                    InspectionListItemViewModel inspectionItem => InspectionInfoWindow(inspectionItem),
                    AssetMapItemViewModel assetItem => AssetInfoWindow(assetItem),
                    CapitalWorkTaskMapItemViewModel capitalWorkTaskMapItemViewModel => CapitalWorkTaskInfoWindow(capitalWorkTaskMapItemViewModel),                    
                    _ => null
                };
            }

            public View GetInfoWindow(Marker marker)
            {
                // Returning null keeps the default frame; GetInfoContents supplies the inner view.
                return null; // Use default info window
            }

            private View InspectionInfoWindow(InspectionListItemViewModel viewModel)
            {
                // The list item view model is reused, so its menu button is hidden to keep it out
                // of the info window.
                viewModel.ShowMenuButton = false;
                // Inflates the layout with MvvmCross binding, so the view's fields bind to the
                // view model.
                var infoView = new MvxAndroidBindingContext(_context, (_context as IMvxLayoutInflaterHolder), viewModel).BindingInflate(Resource.Layout.mapmarker_inspection_layout, null);
                infoView.SetPadding(0, 0, 0, 0);

                return infoView;
            }

            private View JobInfoWindow(JobListItemViewModel viewModel)
            {
                // Refreshes the job's distance before inflating, so the window shows the current
                // value.
                viewModel.UpdateDistance();
                viewModel.ShowMenuButton = false;
                var infoView = new MvxAndroidBindingContext(_context, (_context as IMvxLayoutInflaterHolder), viewModel).BindingInflate(Resource.Layout.mapmarker_job_layout, null);
                infoView.SetPadding(0, 0, 0, 0);

                return infoView;
            }

            private View AssetInfoWindow(AssetMapItemViewModel viewModel)
            {
                // Asset and capital-work-task windows are inflated without changing any view-model
                // flags.
                var infoView = new MvxAndroidBindingContext(_context, (_context as IMvxLayoutInflaterHolder), viewModel).BindingInflate(Resource.Layout.mapmarker_asset_layout, null);
                infoView.SetPadding(0, 0, 0, 0);

                return infoView;
            }

            private View CapitalWorkTaskInfoWindow(CapitalWorkTaskMapItemViewModel viewModel)
            {
                var infoView = new MvxAndroidBindingContext(_context, (_context as IMvxLayoutInflaterHolder), viewModel).BindingInflate(Resource.Layout.mapmarker_capital_work_layout, null);
                infoView.SetPadding(0, 0, 0, 0);

                return infoView;
            }
        }
    }
}
