/*
 * Google Maps cluster renderer that draws cluster markers with a shared tinted background icon and
 * lets the caller decide how single item markers look. Cluster icons are built once per size
 * bucket and cached in _icons. Single items pass through the MarkerIconSetter callback before
 * rendering, and each finished marker carries its item in Tag. Failures while preparing an item
 * marker are logged and swallowed instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using AndroidX.Core.Content;
using NormeTix.Services;
using Com.Google.Maps.Android.Clustering;
using Com.Google.Maps.Android.Clustering.View;
using Com.Google.Maps.Android.UI;
using MvvmCross;

namespace NormeTix.Droid.CustomViews
{
    public class MapClusterRenderer : DefaultClusterRenderer
    {
        private Context _context;
        private IconGenerator _iconGenerator;
        /// <summary>
        /// Keyed by cluster bucket, so all clusters in the same bucket share one bitmap.
        /// </summary>
        private Dictionary<int, BitmapDescriptor> _icons = new Dictionary<int, BitmapDescriptor>();

        public MapClusterRenderer(Context context, GoogleMap map, ClusterManager clusterManager) : base(context, map,
            clusterManager)
        {
            _context = context;
            SetupIconAppearance();
        }

        /// <summary>
        /// Used when the runtime wraps an existing Java object; it does not run
        /// SetupIconAppearance.
        /// </summary>
        protected MapClusterRenderer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private void SetupIconAppearance()
        {
            var backgroundShape = ContextCompat.GetDrawable(_context, Resource.Drawable.x_map_cluster_background);
            // SrcAtop paints the colour only over the drawable's own pixels, so the shape keeps
            // its outline but takes the surround colour.
            backgroundShape.SetColorFilter(new Color(ContextCompat.GetColor(_context, Resource.Color.map_cluster_surround)), PorterDuff.Mode.SrcAtop);

            _iconGenerator = new IconGenerator(_context);
            _iconGenerator.SetBackground(backgroundShape);

            var inflater = (LayoutInflater)_context.GetSystemService(Context.LayoutInflaterService);

            // Inflated without a parent because IconGenerator hosts the view itself.
            var layout = inflater.Inflate(Resource.Layout.x_map_cluster_icon, null, false);
            _iconGenerator.SetContentView(layout);
        }

        protected override void OnBeforeClusterItemRendered(Java.Lang.Object obj, MarkerOptions markerOptions)
        {
            try
            {
                // The callback runs before the base call, and both sit inside the try, so a
                // failure in either for one item is caught here and does not escape into map
                // rendering.
                MarkerIconSetter?.Invoke(obj, markerOptions);
                base.OnBeforeClusterItemRendered(obj, markerOptions);
            }
            catch (Exception ex)
            {
                // Logging is best-effort: if no ILogService is registered or logging itself
                // throws, the error is dropped.
                try
                {
                    // Just log, catch to prevent map crash
                    if (Mvx.IoCProvider.TryResolve<ILogService>(out var logService))
                        logService.AddServerAndLocalLog(LogLevel.Critical, nameof(MapClusterRenderer),
                            $"{nameof(OnBeforeClusterItemRendered)} - marker options {markerOptions}, position {markerOptions?.Position}.", ex, Services.FullSyncService.LastHost);
                }
                catch (Exception) { }
            }
        }

        protected override void OnClusterItemRendered(Java.Lang.Object obj, Marker marker)
        {
            // Storing the item on the marker lets marker click handlers get back the underlying
            // item.
            marker.Tag = obj;
            base.OnClusterItemRendered(obj, marker);
        }

        protected override void OnBeforeClusterRendered(ICluster cluster, MarkerOptions markerOptions)
        {
            var bucket = GetBucket(cluster);
            // On a cache miss the icon is generated with the bucket's text and stored, and later
            // clusters in that bucket reuse it.
            BitmapDescriptor descriptor = _icons.ContainsKey(bucket) ? _icons[bucket] : null;

            if (descriptor == null)
            {
                descriptor = BitmapDescriptorFactory.FromBitmap(_iconGenerator.MakeIcon(GetClusterText(bucket)));
                _icons[bucket] = descriptor;
            }

            markerOptions.SetIcon(descriptor);
        }

        /// <summary>
        /// Receives each item and its marker options before the item marker is created; it may be
        /// left null.
        /// </summary>
        public Action<Java.Lang.Object, MarkerOptions> MarkerIconSetter { get; set; }
    }
}
