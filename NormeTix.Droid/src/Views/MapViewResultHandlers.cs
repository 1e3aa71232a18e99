/*
 * Adapts two Google Maps callbacks for .NET code. Map readiness is re-raised as a MapReady event
 * carrying the GoogleMap, and map loading triggers the given MapView's RunPostReadyActions.
 */
using Android.Gms.Maps;
using System;

namespace NormeTix.Droid.Views
{
	public class MapOnReady : Java.Lang.Object, IOnMapReadyCallback
	{
		public event EventHandler<OnMapReadyEventArgs> MapReady;
		public void OnMapReady(GoogleMap googleMap)
		{
			MapReady?.Invoke(this, new OnMapReadyEventArgs { Map = googleMap });
		}

		public class OnMapReadyEventArgs : EventArgs
		{
			public GoogleMap Map { get; set; }
		}
	}

	public class MapLoaded : Java.Lang.Object, GoogleMap.IOnMapLoadedCallback
	{
		private readonly MapView _mapView;
		public MapLoaded(MapView mapView) 
		{
			_mapView = mapView;
		}

		public void OnMapLoaded()
		{
			_mapView.RunPostReadyActions();
		}
	}
}
