/*
 * Drives the app's Assets tab through the device host's script lines and checks three things: what
 * the device printed, the device's own database, and the server's store. Each test starts the app
 * on a fresh LoggedIn() copy, so device-side changes never reach another test. The server's store
 * is the one AppHarness shared by the whole collection, so tests that change server rows other
 * tests read put those rows back at their end. Listing checks use DeviceRun.After, so they see
 * only the last listing printed.
 */
using System.Linq;
using NetTopologySuite.IO;
using NormeTix.Models;
using Xunit;

namespace NormeTix.Tests
{
    /// <summary>The Assets tab (Home's fourth tab) and the asset screens it opens, as jsmith uses them.</summary>
    [Collection(AppCollection.Name)]
    public class AssetTests
    {
        /// <summary>
        /// The collection's one harness; its server store outlives each test.
        /// </summary>
        readonly AppHarness _app;

        public AssetTests(AppHarness app)
        {
            _app = app;
        }

        /// <summary>Starts the app where jsmith has logged in, opens the Assets tab and goes on with the lines.</summary>
        DeviceRun Assets(string lines) => _app.Run(_app.LoggedIn(), "set SelectedTabIndex 3\n" + lines);

        /// <summary>
        /// The first server asset with exactly this name, or null. Tests use it both to see an
        /// upload and to prove nothing was uploaded.
        /// </summary>
        static Asset ServerAsset(AppHarness app, string name) => app.Server(db => db.Table<Asset>().FirstOrDefault(a => a.Name == name));

        [Fact]
        public void TheAssetsTabListsTheAssetsOfTheUsersContracts()
        {
            // Each listed row is printed after its index in brackets, so "] Road - Main Street"
            // matches a row whatever its position.
            var run = Assets("show AssetsList");

            Assert.Contains("== AssetView (AssetViewModel)", run.Output);
            Assert.Contains("] Road - Main Street", run.Output);
            Assert.Contains("] Road - River Road", run.Output);
            Assert.Contains("] Sign - Stop sign, Main St / Mill Rd", run.Output);
        }

        /// <summary>
        /// Each case runs one change inside the filter, then lists what must and must not be shown.
        /// Assert.All passes on an empty array, so the ActiveStage case checks only hidden rows and
        /// the Reset case only listed ones.
        /// </summary>
        [Theory]
        [InlineData("run ToggleAssetTypeCommand AssetTypes[1]", new[] { "Sign - Stop sign" }, new[] { "Road - Main Street", "Road - River Road" })]
        [InlineData("run ToggleAssetTypeCommand AssetTypes[3]", new[] { "Truck - Tip truck" }, new[] { "Road - Main Street", "Sign - Stop sign" })]
        [InlineData("run ActiveStageToggleCommand", new string[0], new[] { "Road - Main Street", "Road - River Road", "Sign - Stop sign" })]
        [InlineData("run DistanceFromMeToggleCommand", new[] { "Road - Main Street" }, new[] { "Road - River Road" })]
        [InlineData("run ResetCommand", new[] { "Road - Main Street", "Road - River Road", "Sign - Stop sign", "Truck - Tip truck" }, new string[0])]
        public void TheFilterKeepsOnlyTheTickedAssetTypesAndStages(string change, string[] listed, string[] hidden)
        {
            // The location line gives the device a position before the filter opens; the
            // DistanceFromMe case needs it, and with it Main Street stays while River Road goes.
            var run = Assets("location -37.8101 144.9645\nrun ShowFilterCommand\n" + change + "\nrun CloseCommand\nshow AssetsList");

            // After starts at the last echoed "> show AssetsList" line, which is the listing made
            // once the filter closed.
            var list = run.After("> show AssetsList");
            Assert.All(listed, asset => Assert.Contains(asset, list));
            Assert.All(hidden, asset => Assert.DoesNotContain(asset, list));
        }

        [Fact]
        public void TheFilterIsKeptForTheNextStart()
        {
            // The first run only ticks the type and closes the filter; it never lists.
            var first = Assets("run ShowFilterCommand\nrun ToggleAssetTypeCommand AssetTypes[1]\nrun CloseCommand");
            // Before the second start, asset 2 loses its parent and gets HierarchyPath '2' in the
            // device database.
            AppHarness.Change(first.Folder, "update Asset set ParentAssetID = null, HierarchyPath = '2' where _id = 2");

            // The second run on the same folder never opens the filter, so whatever it hides comes
            // from what the first run left in the folder.
            var list = _app.Run(first.Folder, "set SelectedTabIndex 3\nshow AssetsList").After("> show AssetsList");
            Assert.Contains("Sign - Stop sign", list);
            Assert.DoesNotContain("Road - Main Street", list);
        }

        [Fact]
        public void TheFilterByHierarchyKeepsTheAssetsOfTheTickedItems()
        {
            // Ticks the first item of the first level and applies it, then does the same one level
            // down. The list must then hold Main Street alone.
            var run = Assets("run ShowFilterCommand\nrun AssetHierarchySelectedCommand\n"
                + "set AssetHierarchyLevels[0].AssetHierarchyCheckableItems[0].Checked True\n"
                + "run AssetHierarchyLevels[0].AssetHierarchyItemsSetCommand AssetHierarchyLevels[0].AssetHierarchyItemsChecked\n"
                + "set AssetHierarchyLevels[1].AssetHierarchyCheckableItems[0].Checked True\n"
                + "run AssetHierarchyLevels[1].AssetHierarchyItemsSetCommand AssetHierarchyLevels[1].AssetHierarchyItemsChecked\n"
                + "run CloseCommand\nshow AssetsList");

            var list = run.After("> show AssetsList");
            Assert.Contains("[0] Road - Main Street", list);
            Assert.DoesNotContain("River Road", list);
            Assert.DoesNotContain("Stop sign", list);
        }

        [Fact]
        public void TheRowsShowTheirPathInTheHierarchyChosenInTheFilter()
        {
            // A second hierarchy that jsmith may view puts Main Street in Central ward. A first visit to the filter sets Maintenance zones;
            // the second resets the filter (so the screen no longer edits the list's own filter) and chooses Wards.
            var folder = _app.LoggedIn();
            // Row ids here sit beside the seeded ones: hierarchy 2, level 3, item 4, ACL item 24
            // and action and permission 140. The new item links asset 1, and the permission row
            // gives ACL group 1 "Device - View" on the Wards hierarchy.
            AppHarness.Change(folder, "insert into AssetHierarchy (_id, Status, Name, CompanyID) values (2, 0, 'Wards', 1)",
                "insert into AssetHierarchyLevel (_id, Status, Name, AssetHierarchyID) values (3, 0, 'Ward', 2)",
                "insert into AssetHierarchyItem (_id, Status, AssetHierarchyLevelID, Name) values (4, 0, 3, 'Central ward')",
                "insert into AssetHierarchyItemAsset (_id, Status, Modified, LastSync, UniqueID, AssetHierarchyItemID, AssetID) values (3, 0, 1, 1, 'ahia-3', 4, 1)",
                "insert into ContractAssetHierarchy (_id, Status, ContractID, AssetHierarchyID) values (3, 0, 1, 2)",
                "insert into ACLItem (_id, Status, Name, CompanyID, SourceTableName, SourceTableID) values (24, 0, 'Wards Permissions', 1, 'AssetHierarchy', 2)",
                "insert into ACLItemAction (_id, Status, Name, AclItemID) values (140, 0, 'Device - View', 24)",
                "insert into ACLItemActionPermission (_id, Status, ACLItemActionID, ACLGroupID, Allowed) values (140, 0, 140, 1, 1)");

            // AssetHierarchies[1] is the second hierarchy offered, and the one whose item Central
            // ward the assertion expects.
            var run = _app.Run(folder, "set SelectedTabIndex 3\nrun ShowFilterCommand\nrun CloseCommand\nrun ShowFilterCommand\nrun ResetCommand\n"
                + "run AssetHierarchyViewModel.AssetHierarchySelectedCommand AssetHierarchyViewModel.AssetHierarchies[1]\nrun CloseCommand\n"
                + "run LoadAdditionalDataCommand 0\nshow AssetsList\nshow AssetsList[0].AssetHierarchyNamePath");

            Assert.Contains("[0] Road - Main Street", run.After("> show AssetsList"));
            // The path is listed one character a line.
            var path = run.After("> show AssetsList[0].AssetHierarchyNamePath").Split('\n').Where(line => line.StartsWith("  [")).Select(line => line.Substring(line.IndexOf(']') + 2));
            Assert.Equal("Central ward", string.Concat(path));
        }

        [Fact]
        public void ASearchByNameListsTheMatchingAssetsUntilTheFilterButtonClearsIt()
        {
            // "answer Manual Search" picks the search kind and "answer river" is the text searched
            // for. The second listing follows ShowFilterCommand, which clears the search.
            var run = Assets("run ShowSearchCommand\nanswer Manual Search\nanswer river\nshow AssetsList\nrun ShowFilterCommand\nshow AssetsList");

            Assert.Contains("SearchApplied = True", run.Output);
            // IndexOf finds the first listing, so found holds both listings. The Main Street check
            // below is cut at the filter command so it sees only the search result.
            var found = run.Output.Substring(run.Output.IndexOf("> show AssetsList"));
            Assert.Contains("[0] Road - River Road", found);
            Assert.DoesNotContain("Main Street", found.Substring(0, found.IndexOf("> run ShowFilterCommand")));
            // The last listing, made once the filter button cleared the search, has Main Street
            // again.
            var cleared = run.After("> show AssetsList");
            Assert.Contains("Road - Main Street", cleared);
            Assert.Contains("[toast] Cleared Asset Search Criteria", run.Output);
        }

        [Fact]
        public void AnAssetsGeneralDetailsAreEditedSavedAndUploaded()
        {
            // AssetsList[1] is River Road, row 3 in both databases. Run returns only after uploads
            // end, so the server check below needs no waiting.
            var run = Assets("run AssetEditCommand AssetsList[1]\nset Notes Resealed in March\nset AlertNotes Low bridge ahead\nrun SaveCommand");

            Assert.Contains("AssetName = \"River Road\"", run.Output);
            Assert.Contains("== AssetView (AssetViewModel)", run.After("> run SaveCommand"));
            // Db() opens a new connection; the using closes it.
            using (var db = run.Db())
                Assert.Equal("Resealed in March", db.Find<Asset>(3).Notes);
            var uploaded = _app.Server(db => db.Find<Asset>(3));
            Assert.Equal("Resealed in March", uploaded.Notes);
            Assert.Equal("Low bridge ahead", uploaded.AlertNotes);
        }

        [Theory]
        [InlineData("No", 2)]
        [InlineData("Yes", 3)]
        public void DisposingAnAssetWithoutDisposalDetailsAsksFirst(string answer, int stage)
        {
            // Stages[2] picks the disposal stage without any disposal date or cost, which makes
            // Save ask the question.
            var run = Assets("run AssetEditCommand AssetsList[1]\nrun StageSelectedCommand Stages[2]\nrun SaveCommand\nanswer " + answer);

            Assert.Contains("? You have not entered Disposal Date or Disposal Cost do you want to continue saving?", run.Output);
            using (var db = run.Db())
            {
                var asset = db.Find<Asset>(3);
                Assert.Equal(stage, asset.Stage);
                // "Yes" saves stage 3 with a disposal cost of 0, while "No" keeps stage 2 and a
                // null cost. The cast gives the conditional one type able to hold both values.
                Assert.Equal(answer == "Yes" ? 0m : (decimal?)null, asset.DisposalCost);
            }
            // The upload changed asset 3 in the shared server store, so its stage and disposal
            // fields are put back for later tests.
            _app.Server(db => db.Execute("update Asset set Stage = 2, DisposalDate = null, DisposalCost = null where _id = 3"));
        }

        [Fact]
        public void ANewSignIsCreatedAtTheDevicesLocationAndUploaded()
        {
            // "answer Road" picks the parent asset type asked for after AddNewAssetCommand.
            // DetermineClosestParentAssetCommand then uses the location given just before it.
            var run = Assets("show AssetTypes\nrun AddNewAssetCommand\nanswer Road\nset AssetName Give way, Mill Rd\n"
                + "set AssetAttributeGroups[0].AssetAttributes[0].CustomText Give way\nrun ContractAssets[0].CheckedCommand\n"
                + "location -37.8105 144.965\nrun DetermineClosestParentAssetCommand\nrun SaveCommand\nshow AssetsList");
            // Marks ContractRoad row 1 on the device as changed since its last sync, since its
            // Modified becomes one past LastSync.
            using (var db = run.Db())
                db.Execute("update ContractRoad set Modified = LastSync + 1 where _id = 1");
            // A second start on the same folder opens the first job on the Jobs tab (index 1),
            // comments on it and saves. The server must then hold that comment for job 1.
            _app.Run(run.Folder, "set SelectedTabIndex 1\nrun JobSelectedObjectCommand JobsList[0]\nset Comments Give way placed\nrun SaveCommand\nrun ConfirmSaveCommand");

            Assert.DoesNotContain("] Sign post\n", run.Output);
            Assert.Contains("] Sign - Give way, Mill Rd", run.After("> show AssetsList"));
            Assert.Contains(_app.Server(db => db.Table<JobComment>().Where(c => c.JobID == 1).ToList()), c => c.Comment == "Give way placed");
            var asset = ServerAsset(_app, "Give way, Mill Rd");
            Assert.NotNull(asset);
            Assert.Equal(2, asset.AssetTypeID);
            Assert.Equal("Give way", asset.CustomText1);
            Assert.Equal((int)DatabaseValue.AssetStage.Planned, asset.Stage);
            // The parent is asset 1 and the chainage 494, both found from the device's position,
            // not typed in.
            Assert.Equal((1, 494), (asset.ParentAssetID, asset.ChainageFrom));
            Assert.Equal(1, _app.Server(db => db.Table<ContractAsset>().Single(ca => ca.AssetID == asset._id).ContractID));
            // AssetLocation holds WKB, so X is the longitude and Y the latitude.
            var location = (NetTopologySuite.Geometries.Point)new WKBReader().Read(_app.Server(db => db.Table<AssetLocation>().Single(al => al.AssetID == asset._id)).Location);
            Assert.Equal(144.965, location.X, 5);
            // The stored latitude is -37.81 to five places, while the location line gave -37.8105;
            // the longitude is stored as given.
            Assert.Equal(-37.81, location.Y, 5);
        }

        [Theory]
        [InlineData("", "InvalidMessage = \"Please select at least 1 Contract\"")]
        [InlineData("run ContractAssets[0].CheckedCommand", "InvalidMessage = \"Please complete the location details. If drawing a shape, be sure to press the complete button once you are finished.\"")]
        public void ANewSignNeedsAContractAndALocation(string lines, string message)
        {
            // "answer No Parent Asset" skips the parent choice, so the only thing the two cases
            // differ in is whether a contract is ticked.
            var run = Assets("run AddNewAssetCommand\nanswer No Parent Asset\nset AssetName Unplaced sign\n"
                + "set AssetAttributeGroups[0].AssetAttributes[0].CustomText Keep left\n" + lines + "\nrun SaveCommand");

            Assert.Contains(message, run.Output);
            Assert.DoesNotContain("<NullReferenceException>", run.Output);
            // A failed save keeps the edit screen open, and ServerAsset confirms nothing reached
            // the server.
            Assert.Contains("== EditAssetTabView", run.After("> run SaveCommand"));
            Assert.Null(ServerAsset(_app, "Unplaced sign"));
        }

        [Fact]
        public void CancellingTheParentTypeLeavesNoNewAsset()
        {
            // An empty answer leaves the parent type question unanswered, and no edit screen may
            // open.
            var run = Assets("run AddNewAssetCommand\nanswer");

            Assert.Contains("? Choose a Parent Asset Type", run.Output);
            Assert.DoesNotContain("== EditAssetTabView", run.Output);
        }

        [Fact]
        public void ARequiredAttributeMustBeFilledBeforeTheAttributesAreSaved()
        {
            // AssetsList[2] is the stop sign, row 2. The first Save must stop on the empty
            // required attribute, and the second, after filling it, saves and uploads.
            var run = Assets("run AssetEditCommand AssetsList[2]\nrun SaveCommand\nset AssetAttributeGroups[0].AssetAttributes[0].CustomText Stop\nrun SaveCommand");

            Assert.Contains("InvalidMessage = \"Please enter a value for Sign face text\"", run.Output);
            Assert.Contains("== AssetView (AssetViewModel)", run.After("> run SaveCommand"));
            Assert.Equal("Stop", _app.Server(db => db.Find<Asset>(2)).CustomText1);
        }

        [Fact]
        public void AnAssetIsMovedToAnotherItemOfItsHierarchyAndUploaded()
        {
            // The second level of the asset's first hierarchy; its item [1] is Town centre.
            var level = "AssetHierarchies[0].AssetHierarchyLevels[1]";
            var run = Assets("run AssetEditCommand AssetsList[0]\nshow AssetHierarchies[0].AssetHierarchyLevels\nrun " + level + ".AssetHierarchyItemSelectedCommand " + level + ".AssetHierarchyItems[1]\nrun SaveCommand");

            Assert.Contains("SelectedAssetHierarchyItemName=\"Town centre\"", run.Output);
            var items = _app.Server(db => db.Table<AssetHierarchyItemAsset>().Where(link => link.AssetID == 1 && link.Status == 0).Select(link => link.AssetHierarchyItemID).OrderBy(id => id).ToList());
            // After the move, asset 1 has active links to items 1 and 3.
            Assert.Equal(new[] { 1, 3 }, items);
            // Server<T> needs a return value, so the two Execute counts are added only to give the
            // lambda one. Links 1 and 2 become active again, and the rows the move added (ids
            // above 2) are deleted.
            _app.Server(db => db.Execute("update AssetHierarchyItemAsset set Status = 0 where _id in (1, 2)") + db.Execute("delete from AssetHierarchyItemAsset where _id > 2"));
        }

        [Fact]
        public void ASignIsMovedAlongItsRoadByChainage()
        {
            // The seeded location bytes are kept so the end of the test can restore them.
            var seeded = _app.Server(db => db.Table<AssetLocation>().Single(al => al.AssetID == 2)).Location;
            // The face text is filled because Save stops while this sign's required attribute is
            // empty, as ARequiredAttributeMustBeFilledBeforeTheAttributesAreSaved shows.
            // ChainageFromChangedCommand then moves the sign to chainage 600 along its parent
            // road.
            var run = Assets("run AssetEditCommand AssetsList[2]\nset AssetAttributeGroups[0].AssetAttributes[0].CustomText Stop\n"
                + "set ChainageFrom 600\nrun ChainageFromChangedCommand\nrun SaveCommand");

            Assert.Contains("SelectedParentAsset = RD-0001 Main Street", run.Output);
            Assert.Contains("ShowChainage = True", run.Output);
            Assert.Equal(600, _app.Server(db => db.Find<Asset>(2)).ChainageFrom);
            Assert.Empty(_app.Server(db => db.Table<AssetHierarchyItemAsset>().Where(link => link.AssetID == 2).ToList()));
            // Moving from chainage 450 to 600 along Main Street puts the point at longitude
            // 144.966, to three places.
            Assert.Equal(144.966, ((NetTopologySuite.Geometries.Point)new WKBReader().Read(_app.Server(db => db.Table<AssetLocation>().Single(al => al.AssetID == 2)).Location)).X, 3);
            // Restores chainage 450 and the seeded point on the shared server, adding the counts
            // only so the lambda returns a value.
            _app.Server(db => db.Execute("update Asset set ChainageFrom = 450 where _id = 2") + db.Execute("update AssetLocation set ChainageFrom = 450, ChainageTo = 450, Location = ? where AssetID = 2", seeded));
        }

        [Fact]
        public void AComponentIsAddedToASign()
        {
            // AddNewAssetCommand on the sign's edit screen creates a component of it. The sign's
            // face text is then filled so the sign's own Save can go through.
            var run = Assets("run AssetEditCommand AssetsList[2]\nrun AddNewAssetCommand\nset AssetName Post of the stop sign\nrun SaveCommand\nshow AssetsList\n"
                + "set AssetAttributeGroups[0].AssetAttributes[0].CustomText Stop\nrun SaveCommand");

            Assert.Contains("[0] Sign post - Post of the stop sign", run.Output);
            var component = ServerAsset(_app, "Post of the stop sign");
            Assert.NotNull(component);
            Assert.Equal(3, component.AssetTypeID);
            // The component is type 3 and hangs under the sign, asset 2.
            Assert.Equal(2, component.ParentAssetID);
        }

        [Fact]
        public void TheAssetMenuListsTheJobsOnTheAsset()
        {
            // The menu is for row 0, Main Street; answering picks its "View Jobs for Road" entry,
            // and the menu also prints "5. View Inspections for Road".
            var run = Assets("run AssetMenuCommand 0\nanswer View Jobs for Road\nshow JobsList");

            Assert.Contains("  5. View Inspections for Road", run.Output);
            Assert.Contains("== JobActivityView (JobActivityViewModel)", run.Output);
            Assert.Contains("[0] Job - 1 - RD-0001 - Main Street", run.Output);
        }

        [Fact]
        public void TheAssetMenuStartsAnInspectionOfTheAsset()
        {
            // Row 2 is the stop sign, so its menu offers "Add Inspection to Sign".
            var run = Assets("run AssetMenuCommand 2\nanswer Add Inspection to Sign");

            Assert.Contains("== EditInspectionTabView (EditInspectionTabViewModel)", run.Output);
        }
    }
}
