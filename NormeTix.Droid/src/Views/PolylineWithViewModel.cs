/*
 * Wraps a map polyline tied to a map item view model, plus an optional marker.
 * CreateOptionsAndShape converts coordinates to line points on a worker thread and abandons the
 * work when any passed TaskCancel is cancelled. It adds the line only when not clustered, or when
 * the line is in view at or above the minimum zoom. Colour, clickability and z-index live in
 * fields and are mirrored onto the line once it exists.
 */
using Android.Graphics;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using NormeTix.Extensions;
using NormeTix.LocalModels;
using NormeTix.ViewModels;
using NetTopologySuite.Geometries;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NormeTix.Droid.Views
{
	class PolylineWithViewModel : Java.Lang.Object, IPolygonOrPolylineWithViewModel
	{
		public void AddToMap(GoogleMap map)
		{
			// Unlike the polygon, the line itself gets no Tag; only a marker from AddMarkerToMap
			// points back to this object.
			Polyline = map.AddPolyline(Options);
			Polyline.Color = StrokeColour;
			Polyline.Clickable = Clickable;
			Polyline.ZIndex = ZIndex;
			Map = map;
		}

		public async Task CreateOptionsAndShape(GoogleMap map, IMapItemViewModel viewModel, Coordinate[] coordinates, float strokeWidth, string uniqueID, int minZoomForVisibility, NetTopologySuite.Geometries.Polygon screenBounds, bool clustered, float zIndex = 0f, List<TaskCancel> taskCancels = null)
		{
			Options = new PolylineOptions();
			await Task.Run(() => {
				foreach (Coordinate c in coordinates)
				{
					LatLng latLng = new LatLng(c.Y, c.X);
					Options.Add(latLng);
					latLng?.Dispose();
					if (taskCancels?.Any(tc => tc?.Cancelled == true) == true)
						return;
				}

				// Takes the middle vertex by index: 5 coordinates give index 2, the third point,
				// and 4 coordinates also give index 2.
				MidPoint = coordinates[coordinates.Length / 2];
			});

			Options.InvokeWidth(strokeWidth);
			// A cancellation seen here disposes the options and returns before ViewModel and
			// UniqueID are set.
			if (taskCancels?.Any(tc => tc?.Cancelled == true) == true)
			{
				Options?.Dispose();
				return;
			}

			ViewModel = viewModel;
			var geometryWithinView = (viewModel.LocationGeometry != null && screenBounds.Intersects(viewModel.LocationGeometry))
				|| (!viewModel.Locations.IsNullOrEmpty() && viewModel.Locations.Any((MapLocation ml) => ml.Geometry != null && screenBounds.Intersects(ml.Geometry)));

			// Without clustering the line is always added; with clustering, both the on-screen
			// test and the zoom check must pass.
			if (!clustered || (geometryWithinView && map.CameraPosition.Zoom >= minZoomForVisibility))
				AddToMap(map);

			UniqueID = uniqueID;
		}

		public void AddMarkerToMap(GoogleMap map, MarkerOptions markerOptions, string uniqueID)
		{
			Marker = map.AddMarker(markerOptions);
			markerOptions?.Dispose();
			Marker.Tag = this;
			Map = map;
			UniqueID = uniqueID;
		}

		/// <summary>
		/// Leaves the marker in place; Remove takes that down as well.
		/// </summary>
		public void RemoveShapeOnly()
		{
			if (Polyline == null)
				return;

			Polyline.Remove();
			Polyline?.Dispose();
			Polyline = null;
			Map = null;
		}

		public void Remove()
		{
			RemoveShapeOnly();

			if (Marker == null)
				return;

			Marker.Remove();
			Marker?.Dispose();
			Marker = null;
		}

		private float _zIndex;
		public float ZIndex
		{
			get => _zIndex;
			set
			{
				_zIndex = value;
				if (Polyline != null)
					Polyline.ZIndex = value;
			}
		}
		public int UnselectedColour { get; set; }
		private int _strokeColour;
		public int StrokeColour
		{
			get => _strokeColour;
			set
			{
				_strokeColour = value;
				if (Polyline != null)
					Polyline.Color = value;
			}
		}

		private bool _clickable;
		public bool Clickable
		{
			get => _clickable;
			set
			{
				_clickable = value;
				if (Polyline != null)
					Polyline.Clickable = value;
			}
		}

		public PolylineOptions Options { get; set; }
		public IMapItemViewModel ViewModel { get; set; }
		public Polyline Polyline { get; set; }
		public GoogleMap Map { get; set; }
		public Marker Marker { get; set; }
		public string UniqueID { get; set; }
		public Coordinate MidPoint { get; set; }
		public override string ToString()
		{
			return ViewModel.ToString();
		}
	}
}
