/*
 * Supplies Google Maps tile URLs for one WMTS layer and tile matrix set, both fixed at
 * construction. Each x, y and zoom request is passed to the WMTS service, which builds the URL.
 */
using NormeTix.Maps;
using NormeTix.Services;
using Android.Gms.Maps.Model;
using Java.Net;

namespace NormeTix.Droid.Maps
{
    public class WmtsTileProvider : UrlTileProvider
    {
        private readonly IWmtsService _wmtsService;
        private readonly Layer _layer;
        private readonly TileMatrixSet _tileMatrixSet;

        /// <summary>
        /// Declares tiles as 256 by 256 pixels through the base constructor.
        /// </summary>
        public WmtsTileProvider(IWmtsService wmtsService, Layer layer, TileMatrixSet tileMatrixSet)
            : base(256, 256)
        {
            _wmtsService = wmtsService;
            _layer = layer;
            _tileMatrixSet = tileMatrixSet;
        }

        public override URL GetTileUrl(int x, int y, int zoom)
        {
            var tileUrl =
                _wmtsService.GetTileURL(x, y, zoom, _layer, _tileMatrixSet);

            // A null or blank URL yields null, so the map fetches no tile there.
            if(string.IsNullOrWhiteSpace(tileUrl))
            {
                // don't request tile
                return null;
            }

            // Return URL to tile server
            return new Java.Net.URL(tileUrl);
        }
    }
}
