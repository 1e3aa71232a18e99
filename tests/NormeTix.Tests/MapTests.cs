/*
 * Drives the app with scripted device lines against the Assets tab's map and checks the printed
 * view-model state. Each test adds its own lines (run, show, tap, answer, location) after the map
 * is shown, runs them in a logged-in folder through the shared harness, and searches the output.
 * Often the search covers only the output after a given line, got with After, so that text printed
 * earlier cannot satisfy the assertion.
 */
using System.IO;
using Xunit;

namespace NormeTix.Tests
{
    /// <summary>The map: the Assets tab's map, following the device's location, a custom map layer, and directions from a map.</summary>
    [Collection(AppCollection.Name)]
    public class MapTests
    {
        /// <summary>
        /// Shared by every test in the collection; xUnit passes the same harness to each new
        /// instance.
        /// </summary>
        readonly AppHarness _app;

        public MapTests(AppHarness app)
        {
            _app = app;
        }

        /// <summary>Starts the app where jsmith has logged in, shows the Assets tab's map and goes on with the lines.</summary>
        DeviceRun AssetMap(string lines) => _app.Run(_app.LoggedIn(), "set SelectedTabIndex 3\nrun ShowMapCommand\n" + lines);

        [Fact]
        public void TheAssetMapShowsTheAssetsInViewByAssetType()
        {
            // A tap on the stop sign's marker, near the roads at this zoom, opens the sign.
            var run = AssetMap("show Items\nshow Items[0].ItemViewModels\nshow Items[1].ItemViewModels\n"
                + "tap -37.8101 144.9645\nanswer Sign - SG-0001 Stop sign, Main St / Mill Rd\nanswer Open");

            // The map is shown, its first group is keyed Assets-1, a road is among the items, and
            // the sign is the first choice offered for the tap.
            Assert.Contains("ShowingMap = True", run.Output);
            Assert.Contains("[0] Key=\"Assets-1\"", run.Output);
            Assert.Contains("] Road - RD-0002 River Road", run.Output);
            Assert.Contains("[0] Sign - SG-0001 Stop sign, Main St / Mill Rd", run.Output);
            // Checked only after the Open answer, so the asset code shows that the chosen sign was
            // opened.
            Assert.Contains("AssetCode = \"SG-0001\"", run.After("> answer Open"));
        }

        [Fact]
        public void TheAssetMapFollowsTheAssetFilter()
        {
            // The type at AssetTypes[1] is toggled in the filter before the map's items are
            // printed.
            var run = AssetMap("run ShowFilterCommand\nrun ToggleAssetTypeCommand AssetTypes[1]\nrun CloseCommand\nshow Items");

            var items = run.After("> show Items");
            // Once filtered, the first group is Assets-2 and no Assets-1 group is left.
            Assert.Contains("[0] Key=\"Assets-2\"", items);
            Assert.DoesNotContain("Assets-1", items);
        }

        /// <summary>
        /// In the first case nothing is changed, so the closest asset's name is shown. In the
        /// second, the closest-asset toggle in follow-me settings is switched first, and the info
        /// is hidden.
        /// </summary>
        [Theory]
        [InlineData("", "CurrentLocationAssetName = \"Main Street\"")]
        [InlineData("run FollowMeSettingsCommand\nrun ClosestAssetToggleCommand\nrun CloseCommand\n", "ShowCurrentLocationInfo = False")]
        public void FollowingTheDeviceShowsTheClosestAssetUnlessItIsTurnedOff(string settings, string shown)
        {
            var run = AssetMap(settings + "run ToggleFollowMeCommand\nlocation -37.8101 144.965");

            // Only the output after the reported location is searched, so the centre and the info
            // must follow that fix.
            var followed = run.After("> location -37.8101 144.965");
            // Searched in the whole output, because follow-me is switched on before the location
            // line.
            Assert.Contains("FollowMeActive = True", run.Output);
            Assert.Contains("CentreLat = -37.8101", followed);
            Assert.Contains(shown, followed);
        }

        [Fact]
        public void ACustomLayerChosenForTheMapIsDownloadedShownAndItsFeatureOpened()
        {
            // The layer's GeoJSON is written into the harness store's folder at
            // documents/Layers/1.geojson. The point's coordinates are in [longitude, latitude]
            // order.
            var blob = Path.Combine(_app.Store.Folder, "blobs", "documents", "Layers", "1.geojson");
            Directory.CreateDirectory(Path.GetDirectoryName(blob));
            File.WriteAllText(blob, "{\"type\": \"FeatureCollection\", \"features\": [{\"type\": \"Feature\", \"geometry\": {\"type\": \"Point\", \"coordinates\": [144.9648, -37.8102]}, \"properties\": {\"Name\": \"Pit 12\", \"Depth\": \"1.2 m\"}}]}");

            // Once the layer is selected, Items[2] is expected to hold its features, and the first
            // of them is tapped.
            var run = AssetMap("run FollowMeSettingsCommand\nrun CustomMapLayers[0].ToggleMapSelected\nrun CloseCommand\n"
                + "run MapItemTapActionAsync Items[2].ItemViewModels[0]\nshow StyledFeature.DetailsSections");

            Assert.Contains("== CustomMapLayerFeatureView (CustomMapLayerFeatureViewModel)", run.Output);
            // The feature's title comes from its Name property, and Depth is listed among the
            // details.
            Assert.Contains("StyledFeature = Pit 12", run.Output);
            Assert.Contains("Depth: 1.2 m", run.Output);
        }

        [Fact]
        public void DirectionsToAnAssetOpenTheMapsApp()
        {
            // Directions start from the asset's edit view, reached from AssetsList[2], not from
            // the map.
            var run = _app.Run(_app.LoggedIn(), "set SelectedTabIndex 3\nrun AssetEditCommand AssetsList[2]\nrun NavigateCommand");

            // The asset's latitude and longitude go into the maps link as daddr.
            Assert.Contains("[open] http://maps.google.com/?daddr=-37.8101,144.9645", run.Output);
        }
    }
}
