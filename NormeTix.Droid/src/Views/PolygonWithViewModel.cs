/*
 * Wraps a filled map polygon tied to a map item view model, plus an optional marker.
 * CreateOptionsAndShape builds the vertex list on a worker thread and stops if any passed
 * TaskCancel is cancelled. It adds the shape to the map only when it is not clustered, or when it
 * is on screen at a high enough zoom. Stroke colour, clickability and z-index are kept in fields
 * and copied to the live polygon whenever one exists.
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
	class PolygonWithViewModel : Java.Lang.Object, IPolygonOrPolylineWithViewModel
	{
		public void AddToMap(GoogleMap map)
		{
			Polygon = map.AddPolygon(Options);
			Polygon.Tag = this;
			Polygon.StrokeColor = StrokeColour;
			Polygon.Clickable = Clickable;
			Polygon.ZIndex = ZIndex;
			// The fill reuses the stroke's red, green and blue with alpha 100 of 255. For example,
			// an opaque red stroke gives a fill of (255, 0, 0, 100), about 39 percent opaque.
			Color color = new Color(Polygon.StrokeColor);
			int alpha = 100;
			Polygon.FillColor = new Color(color.R, color.G, color.B, alpha);
			Map = map;
		}

		/// <summary>
		/// Same flow as the polyline version, except the anchor is the first vertex.
		/// </summary>
		public async Task CreateOptionsAndShape(GoogleMap map, IMapItemViewModel viewModel, Coordinate[] coordinates, float strokeWidth, string uniqueID, int minZoomForVisibility, NetTopologySuite.Geometries.Polygon screenBounds, bool clustered, float zIndex = 0f, List<TaskCancel> taskCancels = null)
		{
			Options = new PolygonOptions();
			await Task.Run(() => {
				foreach (Coordinate c in coordinates)
				{
					LatLng latLng = new LatLng(c.Y, c.X);
					Options.Add(latLng);
					latLng?.Dispose();
					// Cancellation is checked after every vertex, and an early return leaves
					// MidPoint unset.
					if (taskCancels?.Any(tc => tc?.Cancelled == true) == true)
						return;
				}

				// Needs at least one coordinate.
				MidPoint = coordinates[0];
			});

			Options.InvokeStrokeWidth(strokeWidth);
			// If cancelled here, the options are disposed and ViewModel and UniqueID stay unset.
			if (taskCancels?.Any(tc => tc?.Cancelled == true) == true)
			{
				Options?.Dispose();
				return;
			}

			ViewModel = viewModel;
			var geometryWithinView = (viewModel.LocationGeometry != null && screenBounds.Intersects(viewModel.LocationGeometry))
				|| (!viewModel.Locations.IsNullOrEmpty() && viewModel.Locations.Any((MapLocation ml) => ml.Geometry != null && screenBounds.Intersects(ml.Geometry)));

			// For example, a clustered polygon in view at zoom 14 with a minimum of 15 is not
			// added, but its Options are kept for a later AddToMap.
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
		/// Leaves any marker in place; Remove takes that down as well.
		/// </summary>
		public void RemoveShapeOnly()
		{
			if (Polygon == null)
				return;

			Polygon.Remove();
			Polygon?.Dispose();
			Polygon = null;
			Map = null;
		}

		/// <summary>
		/// Removes the shape and any marker added through AddMarkerToMap.
		/// </summary>
		public void Remove()
		{
			RemoveShapeOnly();
			if (Marker != null)
			{
				Marker.Remove();
				Marker.Dispose();
				Marker = null;
			}
		}

		private float _zIndex;
		public float ZIndex
		{
			get => _zIndex;
			set
			{
				_zIndex = value;
				// Before AddToMap there is no polygon, so the value is only stored, and AddToMap
				// applies it when the polygon is created.
				if (Polygon != null)
					Polygon.ZIndex = value;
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
				if (Polygon != null)
					Polygon.StrokeColor = value;
			}
		}

		private bool _clickable;
		public bool Clickable
		{
			get => _clickable;
			set
			{
				_clickable = value;
				if (Polygon != null)
					Polygon.Clickable = value;
			}
		}

		public PolygonOptions Options { get; set; }
		public IMapItemViewModel ViewModel { get; set; }
		public Android.Gms.Maps.Model.Polygon Polygon { get; set; }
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
