// Stands in for the Android platform: Google Maps (Android.Gms.Maps, Android.Gms.Maps.Model) and the maps utility library
// (Com.Google.Maps.Android). The map draws nothing: it keeps its camera and the markers, shapes and overlays added to it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;

namespace Android.Gms.Maps
{
    public class GoogleMap : Java.Lang.Object
    {
        public const int MapTypeNormal = 1;
        public const int MapTypeSatellite = 2;

        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2);
        public int MapType { get; set; } = MapTypeNormal;
        public bool MyLocationEnabled { get; set; }
        public UiSettings UiSettings { get; } = new UiSettings();
        public Projection Projection => new Projection(this);
        public List<Java.Lang.Object> Added { get; } = new List<Java.Lang.Object>();

        public event EventHandler<MapClickEventArgs> MapClick;
        public event EventHandler<MarkerClickEventArgs> MarkerClick;
        public event EventHandler<MarkerDragStartEventArgs> MarkerDragStart;
        public event EventHandler<MarkerDragEndEventArgs> MarkerDragEnd;
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;
        public event EventHandler<MyLocationChangeEventArgs> MyLocationChange;
        /// <summary>
        /// Of these events only MapClick, MarkerClick and InfoWindowClick are ever raised here, and
        /// only by Tap; the real map raises them from touches, drags, camera moves and location
        /// fixes.
        /// </summary>
        public event EventHandler CameraMove;

        IOnCameraIdleListener _cameraIdleListener;

        /// <summary>The camera moves at once and is idle again, so the idle listener hears of it on the main thread's next turn.</summary>
        public void MoveCamera(CameraUpdate update)
        {
            CameraPosition = update.Apply(CameraPosition);
            Android.Views.MainThread.Post(() => _cameraIdleListener?.OnCameraIdle());
        }
        /// <summary>
        /// Moves at once like MoveCamera; the real map animates over time before the camera becomes
        /// idle.
        /// </summary>
        public void AnimateCamera(CameraUpdate update) => MoveCamera(update);

        public Marker AddMarker(MarkerOptions options) => Add(new Marker(this, options));
        public Polygon AddPolygon(PolygonOptions options) => Add(new Polygon(this, options));
        public Polyline AddPolyline(PolylineOptions options) => Add(new Polyline(this, options));
        /// <summary>
        /// The options, and so their tile provider, are ignored, so no tile is ever asked for.
        /// </summary>
        public TileOverlay AddTileOverlay(TileOverlayOptions options) => Add(new TileOverlay(this));

        T Add<T>(T item) where T : Java.Lang.Object
        {
            Added.Add(item);
            return item;
        }

        internal void Remove(Java.Lang.Object item) => Added.Remove(item);

        public void Clear() => Added.Clear();

        /// <summary>
        /// A tap at this place, as the device's screen gives it: on the marker there (24 dp around it; its info window
        /// when it shows one), else on the map.
        /// </summary>
        public void Tap(LatLng point)
        {
            var reach = 24 * 360 / (256 * Math.Pow(2, CameraPosition.Zoom));
            var marker = Added.OfType<Marker>().Where(m => Math.Abs(m.Position.Latitude - point.Latitude) < reach && Math.Abs(m.Position.Longitude - point.Longitude) < reach)
                .OrderBy(m => Math.Abs(m.Position.Latitude - point.Latitude) + Math.Abs(m.Position.Longitude - point.Longitude)).FirstOrDefault();
            if (marker?.IsInfoWindowShown == true)
                InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(marker));
            else if (marker != null)
                MarkerClick?.Invoke(this, new MarkerClickEventArgs(false, marker));
            else
                MapClick?.Invoke(this, new MapClickEventArgs(point));
        }

        /// <summary>The map has loaded once it is laid out, on the main thread's next turn.</summary>
        public void SetOnMapLoadedCallback(IOnMapLoadedCallback callback) => Android.Views.MainThread.Post(() => callback?.OnMapLoaded());
        /// <summary>The camera of a map that has loaded is idle, so the listener hears of it now and after each move.</summary>
        public void SetOnCameraIdleListener(IOnCameraIdleListener listener)
        {
            _cameraIdleListener = listener;
            listener?.OnCameraIdle();
        }
        /// <summary>
        /// The adapter is dropped, so it is never asked for views.
        /// </summary>
        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) { }

        public interface IOnMapLoadedCallback
        {
            void OnMapLoaded();
        }

        public interface IOnCameraIdleListener
        {
            void OnCameraIdle();
        }

        public interface IInfoWindowAdapter
        {
            View GetInfoContents(Marker marker);
            View GetInfoWindow(Marker marker);
        }

        public class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(LatLng point) { Point = point; }

            public LatLng Point { get; }
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(bool handled, Marker marker)
            {
                Handled = handled;
                Marker = marker;
            }

            public bool Handled { get; set; }
            public Marker Marker { get; }
        }

        public class MarkerDragStartEventArgs : EventArgs
        {
            public MarkerDragStartEventArgs(Marker marker) { Marker = marker; }

            public Marker Marker { get; }
        }

        public class MarkerDragEndEventArgs : EventArgs
        {
            public MarkerDragEndEventArgs(Marker marker) { Marker = marker; }

            public Marker Marker { get; }
        }

        public class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Marker marker) { Marker = marker; }

            public Marker Marker { get; }
        }

        public class MyLocationChangeEventArgs : EventArgs
        {
            public MyLocationChangeEventArgs(Android.Locations.Location location) { Location = location; }

            public Android.Locations.Location Location { get; }
        }
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool MyLocationButtonEnabled { get; set; }
        public bool MapToolbarEnabled { get; set; }
    }

    /// <summary>The visible region is what a phone's map of 400 by 700 dp shows around the camera's target at its zoom.</summary>
    public class Projection : Java.Lang.Object
    {
        readonly GoogleMap _map;

        internal Projection(GoogleMap map) { _map = map; }

        public VisibleRegion VisibleRegion
        {
            get
            {
                var target = _map.CameraPosition.Target;
                var degreesPerDp = 360 / (256 * Math.Pow(2, _map.CameraPosition.Zoom));
                var halfWidth = 200 * degreesPerDp;
                var halfHeight = 350 * degreesPerDp * Math.Cos(target.Latitude * Math.PI / 180);
                return new VisibleRegion(new LatLngBounds(new LatLng(target.Latitude - halfHeight, target.Longitude - halfWidth), new LatLng(target.Latitude + halfHeight, target.Longitude + halfWidth)));
            }
        }
    }

    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class SupportMapFragment : AndroidX.Fragment.App.Fragment
    {
        readonly GoogleMap _map = new GoogleMap();

        /// <summary>
        /// Calls back at once on the caller's thread, where the real fragment calls back later on
        /// the main thread once the map is ready.
        /// </summary>
        public void GetMapAsync(IOnMapReadyCallback callback) => callback.OnMapReady(_map);
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal Func<CameraPosition, CameraPosition> Apply { get; }

        internal CameraUpdate(Func<CameraPosition, CameraPosition> apply) { Apply = apply; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLng(LatLng latLng) => new CameraUpdate(c => new CameraPosition(latLng, c.Zoom));
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) => new CameraUpdate(c => cameraPosition);
        public static CameraUpdate ZoomTo(float zoom) => new CameraUpdate(c => new CameraPosition(c.Target, zoom));
        /// <summary>
        /// Only centres the camera on the bounds, keeps the zoom and ignores padding; the real
        /// update changes the zoom to fit the bounds.
        /// </summary>
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) => new CameraUpdate(c => new CameraPosition(bounds.Center, c.Zoom));
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        /// <summary>
        /// Values are kept as given; the real LatLng clamps latitude to -90..90 and wraps longitude
        /// into -180..180.
        /// </summary>
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class LatLngBounds : Java.Lang.Object
    {
        /// <summary>
        /// There is no check that southwest lies south of northeast, and Contains and Center assume
        /// no antimeridian crossing; the real class throws on the first and handles the second.
        /// </summary>
        public LatLngBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; }
        public LatLng Northeast { get; }
        public LatLng Center => new LatLng((Southwest.Latitude + Northeast.Latitude) / 2, (Southwest.Longitude + Northeast.Longitude) / 2);

        public bool Contains(LatLng point) => point.Latitude >= Southwest.Latitude && point.Latitude <= Northeast.Latitude
            && point.Longitude >= Southwest.Longitude && point.Longitude <= Northeast.Longitude;
    }

    public class VisibleRegion : Java.Lang.Object
    {
        public VisibleRegion(LatLngBounds latLngBounds) { LatLngBounds = latLngBounds; }

        public LatLngBounds LatLngBounds { get; }
        public LatLng FarLeft => new LatLng(LatLngBounds.Northeast.Latitude, LatLngBounds.Southwest.Longitude);
        public LatLng FarRight => LatLngBounds.Northeast;
        public LatLng NearLeft => LatLngBounds.Southwest;
        public LatLng NearRight => new LatLng(LatLngBounds.Southwest.Latitude, LatLngBounds.Northeast.Longitude);
    }

    public class CameraPosition : Java.Lang.Object
    {
        public CameraPosition(LatLng target, float zoom) : this(target, zoom, 0, 0) { }
        public CameraPosition(LatLng target, float zoom, float tilt, float bearing)
        {
            Target = target;
            Zoom = zoom;
            Tilt = tilt;
            Bearing = bearing;
        }

        public LatLng Target { get; }
        public float Zoom { get; }
        public float Tilt { get; }
        public float Bearing { get; }

        public static CameraPosition FromLatLngZoom(LatLng target, float zoom) => new CameraPosition(target, zoom);
    }

    public class BitmapDescriptor : Java.Lang.Object { }

    public static class BitmapDescriptorFactory
    {
        /// <summary>
        /// The image is ignored, and markers keep no icon here.
        /// </summary>
        public static BitmapDescriptor FromBitmap(Bitmap image) => new BitmapDescriptor();
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public BitmapDescriptor Icon { get; private set; }
        public bool IsDraggable { get; private set; }
        public float Alpha { get; private set; } = 1;
        public string Title { get; private set; }

        public MarkerOptions SetPosition(LatLng position)
        {
            Position = position;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor icon)
        {
            Icon = icon;
            return this;
        }

        public MarkerOptions SetAlpha(float alpha)
        {
            Alpha = alpha;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions Draggable(bool draggable)
        {
            IsDraggable = draggable;
            return this;
        }

        public MarkerOptions Anchor(float u, float v) => this;
    }

    public class Marker : Java.Lang.Object
    {
        readonly GoogleMap _map;

        internal Marker(GoogleMap map, MarkerOptions options)
        {
            _map = map;
            Position = options.Position;
            Draggable = options.IsDraggable;
            Alpha = options.Alpha;
            Title = options.Title;
        }

        public LatLng Position { get; set; }
        public bool Draggable { get; set; }
        public float Alpha { get; set; }
        public string Title { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public bool IsInfoWindowShown { get; private set; }

        public void SetIcon(BitmapDescriptor icon) { }
        public void ShowInfoWindow() => IsInfoWindowShown = true;
        public void HideInfoWindow() => IsInfoWindowShown = false;
        public void Remove() => _map.Remove(this);
    }

    public class PolygonOptions : Java.Lang.Object
    {
        public List<LatLng> Points { get; } = new List<LatLng>();
        public float StrokeWidth { get; private set; }

        public PolygonOptions InvokeStrokeWidth(float width)
        {
            StrokeWidth = width;
            return this;
        }

        public PolygonOptions Add(LatLng point)
        {
            Points.Add(point);
            return this;
        }
    }

    public class Polygon : Java.Lang.Object
    {
        readonly GoogleMap _map;

        internal Polygon(GoogleMap map, PolygonOptions options)
        {
            _map = map;
            Points = options.Points;
            StrokeWidth = options.StrokeWidth;
        }

        public IList<LatLng> Points { get; set; }
        public float StrokeWidth { get; set; }
        public int StrokeColor { get; set; }
        public int FillColor { get; set; }
        public float ZIndex { get; set; }
        public bool Clickable { get; set; }
        public Java.Lang.Object Tag { get; set; }

        public void Remove() => _map.Remove(this);
    }

    public class PolylineOptions : Java.Lang.Object
    {
        public List<LatLng> Points { get; } = new List<LatLng>();
        public float Width { get; private set; }

        public PolylineOptions InvokeWidth(float width)
        {
            Width = width;
            return this;
        }

        public PolylineOptions Add(LatLng point)
        {
            Points.Add(point);
            return this;
        }
    }

    public class Polyline : Java.Lang.Object
    {
        readonly GoogleMap _map;

        internal Polyline(GoogleMap map, PolylineOptions options)
        {
            _map = map;
            Points = options.Points;
            Width = options.Width;
        }

        public IList<LatLng> Points { get; set; }
        public int Color { get; set; }
        public float Width { get; set; }
        public float ZIndex { get; set; }
        public bool Clickable { get; set; }
        public Java.Lang.Object Tag { get; set; }

        public void Remove() => _map.Remove(this);
    }

    public class TileOverlay : Java.Lang.Object
    {
        readonly GoogleMap _map;

        internal TileOverlay(GoogleMap map) { _map = map; }

        public void Remove() => _map.Remove(this);
    }

    public class TileOverlayOptions : Java.Lang.Object
    {
        public ITileProvider TileProvider { get; private set; }

        public TileOverlayOptions InvokeTileProvider(ITileProvider tileProvider)
        {
            TileProvider = tileProvider;
            return this;
        }
    }

    public interface ITileProvider { }

    public abstract class UrlTileProvider : Java.Lang.Object, ITileProvider
    {
        /// <summary>
        /// The tile size is ignored, and this stub's map never calls GetTileUrl.
        /// </summary>
        protected UrlTileProvider(int width, int height) { }

        public abstract Java.Net.URL GetTileUrl(int x, int y, int zoom);
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Accuracy { get; set; }
        public float Speed { get; set; }
    }
}

namespace Com.Google.Maps.Android.Clustering
{
    public interface IClusterItem
    {
        LatLng Position { get; }
        string Title { get; }
        string Snippet { get; }
    }

    public interface ICluster
    {
        LatLng Position { get; }
        int Size { get; }
    }

    public class ClusterManager : Java.Lang.Object
    {
        readonly List<Java.Lang.Object> _items = new List<Java.Lang.Object>();

        /// <summary>
        /// The context and map are ignored, so items added here never become markers on the map.
        /// </summary>
        public ClusterManager(Context context, GoogleMap map) { }

        public MarkerManager.Collection MarkerCollection { get; } = new MarkerManager.Collection();
        public Com.Google.Maps.Android.Clustering.View.DefaultClusterRenderer Renderer { get; set; }
        public IOnClusterClickListener OnClusterClickListener { get; private set; }

        public void SetOnClusterClickListener(IOnClusterClickListener listener) => OnClusterClickListener = listener;

        public void AddItem(Java.Lang.Object item) => _items.Add(item);
        public void RemoveItem(Java.Lang.Object item) => _items.Remove(item);
        public void ClearItems() => _items.Clear();
        /// <summary>
        /// Empty here, so no clustering or rendering happens and the renderer's hooks and the
        /// cluster click listener are never called.
        /// </summary>
        public void Cluster() { }

        public interface IOnClusterClickListener
        {
            bool OnClusterClick(ICluster cluster);
        }
    }

    public class MarkerManager : Java.Lang.Object
    {
        public class Collection : Java.Lang.Object
        {
            public void Clear() { }
        }
    }
}

namespace Com.Google.Maps.Android.Clustering.View
{
    public class DefaultClusterRenderer : Java.Lang.Object
    {
        public DefaultClusterRenderer(Context context, GoogleMap map, ClusterManager clusterManager) { }
        protected DefaultClusterRenderer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected virtual void OnBeforeClusterItemRendered(Java.Lang.Object item, MarkerOptions markerOptions) { }
        protected virtual void OnClusterItemRendered(Java.Lang.Object clusterItem, Marker marker) { }
        protected virtual void OnBeforeClusterRendered(ICluster cluster, MarkerOptions markerOptions) { }

        /// <summary>
        /// Gives the exact size here; the real renderer rounds sizes above 10 down to one of its
        /// buckets (10, 20, 50, 100 and so on).
        /// </summary>
        protected int GetBucket(ICluster cluster) => cluster.Size;
        /// <summary>
        /// Gives a plain number here; the real renderer adds a plus sign from its first bucket on,
        /// as in 20+.
        /// </summary>
        protected string GetClusterText(int bucket) => bucket.ToString();
    }
}

namespace Com.Google.Maps.Android.UI
{
    public class IconGenerator : Java.Lang.Object
    {
        public IconGenerator(Context context) { }

        public void SetBackground(global::Android.Graphics.Drawables.Drawable background) { }
        public void SetContentView(global::Android.Views.View contentView) { }
        /// <summary>
        /// Returns a blank 1 by 1 bitmap whatever the text, background or content view.
        /// </summary>
        public Bitmap MakeIcon(string text) => Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888);
    }
}
