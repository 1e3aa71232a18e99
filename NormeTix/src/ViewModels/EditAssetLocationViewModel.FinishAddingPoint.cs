/*
 * Drops the last coordinate of the shape being drawn and redraws the map preview from what
 * remains. With two or more points left, the preview is a line under the "ConstructingAssetShape"
 * key; with one point it is cleared; with none, drawing mode also ends.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using NetTopologySuite.Geometries;

namespace NormeTix.ViewModels
{
    public partial class EditAssetLocationViewModel : MvxViewModel<EditAssetViewArguments>, IAssetTabViewModel
    {
        private async Task FinishAddingPoint()
        {
            if (this._currentPolygon == null) this._currentPolygon = new List<Coordinate>();

            // Removes the trailing coordinate, so three points become two, which still draws one
            // segment.
            if (this._currentPolygon.Count > 0)
                this._currentPolygon.RemoveAt(this._currentPolygon.Count - 1);

            if (this._currentPolygon.Count > 0)
            {
                if (this._currentPolygon.Count > 1)
                {
                    // A LineString needs at least two coordinates, hence the Count > 1 check.
                    var line = new LineString(this._currentPolygon.ToArray());
                    await
                        this.MapViewModel.SetItemsForKey("ConstructingAssetShape",
                            new List<AssetMapItemViewModel>
                            {
                                new()
                                {
                                    // Without a background colour in the asset details, the
                                    // preview falls back to NormeTixGreen.
                                    LocationGeometry = line, AssetTypeId = this._parameter.AssetTypeID,
                                    AssetTypeBackgroundColour = this._parameter?.AssetDetails?.AssetTypeBackgroundColour == null 
                                        ? Colour.NormeTixGreen
                                        : global::Xamarin.Essentials.ColorConverters.FromHex(this._parameter.AssetDetails
                                            .AssetTypeBackgroundColour)
                                }
                            });
                }
                else
                {
                    // One point can't form a line, so the preview is cleared but drawing mode
                    // stays on.
                    this.MapViewModel.RemoveItems("ConstructingAssetShape");
                }
            }
            else
            {
                this.MapViewModel.InDrawingMode = false;
                this.MapViewModel.RemoveItems("ConstructingAssetShape");
            }
        }
    }
}
