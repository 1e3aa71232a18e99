/*
 * Wraps a map marker as a cluster item tied to a map item view model. A location is first turned
 * into MarkerOptions, then AddToMap creates the real marker. The two-argument overload also
 * disposes the options, tags the marker with this wrapper and stores an id, after which Position
 * comes from the marker.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Marker = Android.Gms.Maps.Model.Marker;
using NormeTix.Models;
using NormeTix.ViewModels;
using NetTopologySuite.Geometries;
using System;
using System.Threading.Tasks;

namespace NormeTix.Droid.Views
{
	class MarkerWithViewModel : Java.Lang.Object, IMarkerOrOverlayWithViewModel, Com.Google.Maps.Android.Clustering.IClusterItem
	{
		public async Task SetLocationAndViewModel(Coordinate coordinate, IMapItemViewModel viewModel)
		{
			await Task.Run(() => {
				SetLocationAndViewModelNonAwaited(coordinate, viewModel);
			});
		}

		public void SetLocationAndViewModelNonAwaited(Coordinate coordinate, IMapItemViewModel viewModel)
		{
			// LatLng takes latitude first, so Y goes before X: a coordinate with X -1.5 and Y 53.8
			// becomes latitude 53.8, longitude -1.5.
			LatLng latLng = new LatLng(coordinate.Y, coordinate.X);
			Options =  new MarkerOptions();
			Options.SetPosition(latLng);
			latLng.Dispose();
			ViewModel = viewModel;
		}

		public void AddToMap(GoogleMap map)
		{
			Marker = map.AddMarker(Options);
			Map = map;
		}

		public void AddToMap(GoogleMap map, string uniqueID)
		{
			Marker = map.AddMarker(Options);
			Options?.Dispose();
			Options = null;
			Marker.Tag = this;
			Map = map;
			UniqueID = uniqueID;
		}

		public MarkerOptions Options { get; set; }
		public Marker Marker { get; set; }
		public GoogleMap Map { get; set; }
		public IMapItemViewModel ViewModel { get; set; }
		public string UniqueID { get; set; }
		public LatLng Position => Options?.Position ?? Marker?.Position;
		public string Snippet => "";
		public string Title => "";

		public void Remove()
		{
			if (Marker == null)
				return;

			Marker.Tag = null;
			Map = null;
			Marker.Remove();
		}

		public override string ToString()
		{
			return ViewModel.ToString();
		}
	}
}
