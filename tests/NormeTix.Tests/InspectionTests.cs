/*
 * Runs scripted sessions of the device app through AppHarness and checks three things: the printed
 * view-model output, the device database opened with DeviceRun.Db, and the server's tables read
 * through AppHarness.Server. A script is a string of newline-separated commands (set, run, answer,
 * location, show, back). The shared constants are joined to build these scripts, so one edit to a
 * constant changes every test that uses it. AppHarness.Change edits the device database between
 * runs to set up a case. The Statuses and Actions helpers find an inspection by UniqueID, so the
 * same query works on either database. The class is in the AppCollection collection, so its tests
 * share one harness, and each test takes its own folder from LoggedIn.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NormeTix.Models;
using Xunit;

namespace NormeTix.Tests
{
    /// <summary>
    /// Inspections as jsmith does them on the device. The CoPilot quick job and the AutoPilot
    /// camera rest on iOS services (the Flic button, speech to text, the camera
    /// overlay) that the Android app has no view or service for, so they have no test.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class InspectionTests
    {
        /// <summary>
        /// The harness shared across the collection. State between tests is kept apart only by each
        /// test using a new folder from LoggedIn, never by this field.
        /// </summary>
        readonly AppHarness _app;

        /// <summary>
        /// xUnit supplies the collection's single AppHarness instance here.
        /// </summary>
        public InspectionTests(AppHarness app)
        {
            _app = app;
        }

        /// <summary>From the Inspections tab, a new Road inspection in the North region (North Roads Maintenance).</summary>
        const string NewRoadInspectionWithoutAsset = "set SelectedTabIndex 2\nrun AddNewInspectionCommand\nrun AssetTypeSelectedCommand AssetTypes[0]\nrun RegionSelectedCommand Regions[0]\n";

        /// <summary>The same, of Main Street (RD-0001), picked from the asset drop-down.</summary>
        const string NewRoadInspection = NewRoadInspectionWithoutAsset + "run PopulateAssetNoProximityFunction\nrun AssetSelectedCommand Assets[0]\n";

        /// <summary>
        /// The answer line replies to the dialog that StartInspectionCommand raises, so the script
        /// can go on to the next command.
        /// </summary>
        const string Start = "run StartInspectionCommand\nanswer OK\n";

        /// <summary>The inspection covers part of the road, not all of it.</summary>
        const string PartOfTheRoad = "run EntireRoadCommand\n";

        /// <summary>Overall condition (required) is Poor, Potholes found is ticked.</summary>
        const string FillTasks = "set TaskGroups[0].Tasks[0].SelectedReferenceItem TaskGroups[0].Tasks[0].ReferenceItemModels[2]\n"
            + "set TaskGroups[0].Tasks[1].CustomBit true\n";

        /// <summary>Completes and closes the inspection; the list it returns to syncs.</summary>
        const string CompleteAndClose = "run CompleteInspectionCommand\nanswer OK\nrun CloseCommand\n";

        /// <summary>Closing a running inspection pauses it, once the user agrees; the list then syncs.</summary>
        const string PauseAndClose = "run CloseCommand\nanswer OK\n";

        /// <summary>The Inspections tab searched for one inspection by its ID.</summary>
        static string SearchFor(int inspectionId) => $"set SelectedTabIndex 2\nrun OpenInspectionSearchCommand\nset InspectionIDString {inspectionId}\nrun SearchCommand\n";

        /// <summary>
        /// Reads the device database and requires exactly one inspection of the given type. Single
        /// throws on none or on several, so the call is also an assertion. The tests pass 1 for
        /// road inspections, 3 for the job's surveillance inspection, 4 for the Works package and 5
        /// for the Drainage module.
        /// </summary>
        static Inspection OnlyInspection(DeviceRun run, int inspectionTypeId = 1)
        {
            // The connection is disposed after each call, so every helper call opens the database
            // afresh.
            using (var db = run.Db())
                return db.Table<Inspection>().Where(i => i.InspectionTypeID == inspectionTypeId).ToList().Single();
        }

        /// <summary>
        /// The statuses (1 started, 2 paused, 3 resumed, 5 completed, 7 location) of the inspection
        /// with this UniqueID, in the order they were given, on the device or the server.
        /// </summary>
        static int[] Statuses(SQLite.SQLiteConnection db, string inspectionUniqueId)
        {
            // Single also asserts that the inspection exists once in the database queried, so on
            // the server it proves the upload happened.
            var id = db.Table<Inspection>().Single(i => i.UniqueID == inspectionUniqueId)._id;
            // The rows are fetched first and then sorted in memory by StatusDate. For example, a
            // start followed by a completion gives {1, 5}, and a pause and resume between them
            // gives {1, 2, 3, 5}.
            return db.Table<InspectionStatus_>().Where(s => s.InspectionID == id).ToList().OrderBy(s => s.StatusDate).Select(s => s.InspectionStatus).ToArray();
        }

        /// <summary>The task answers of the inspection with this UniqueID, by task, on the device or the server.</summary>
        static List<InspectionAction> Actions(SQLite.SQLiteConnection db, string inspectionUniqueId)
        {
            var id = db.Table<Inspection>().Single(i => i.UniqueID == inspectionUniqueId)._id;
            // Only rows with Status 0 are kept, ordered by task ID. In the FillTasks cases, index
            // 0 is therefore task 1 (overall condition) and index 1 is task 2 (potholes).
            return db.Table<InspectionAction>().Where(a => a.InspectionID == id && a.Status == 0).OrderBy(a => a.InspectionTaskID).ToList();
        }

        [Fact]
        public void ARoadInspectionIsStartedFilledAndCompletedOnTheDeviceAndReachesTheServer()
        {
            // In a single run the inspection is created on Main Street, started, filled, completed
            // and closed. The close makes the list sync, which uploads it.
            var run = _app.Run(_app.LoggedIn(), NewRoadInspection + Start + FillTasks + CompleteAndClose);

            var inspection = OnlyInspection(run);
            // EntireRoad is true because this script never runs PartOfTheRoad.
            Assert.Equal((1, 1, true), (inspection.AssetID, inspection.ContractID, inspection.EntireRoad));
            using (var db = run.Db())
            {
                Assert.Equal(new[] { 1, 5 }, Statuses(db, inspection.UniqueID));
                var actions = Actions(db, inspection.UniqueID);
                // FillTasks picks ReferenceItemModels[2], which is stored as reference item 3 on
                // task 1, and ticks task 2's CustomBit.
                Assert.Equal((1, 3, 2, true), (actions[0].InspectionTaskID, actions[0].CustomReferenceItemID, actions[1].InspectionTaskID, actions[1].CustomBit));
            }
            // Both helpers run against the server database, keyed by the device's UniqueID.
            var (statuses, answers) = _app.Server(db => (Statuses(db, inspection.UniqueID), Actions(db, inspection.UniqueID)));
            Assert.Equal(new[] { 1, 5 }, statuses);
            Assert.Equal((3, true), (answers[0].CustomReferenceItemID, answers[1].CustomBit));

            // A route chosen with no GPS fix shows its map; one of its inspections started, Complete All puts both in the route's group on the server.
            var folder = _app.LoggedIn();
            // Regions[1] and Routes[1] choose the route. OpenInspectionCommand opens one of its
            // inspections, and Complete All is then confirmed with Done.
            var route = _app.Run(folder, "set SelectedTabIndex 2\nrun AddNewInspectionCommand\nrun AssetTypeSelectedCommand AssetTypes[0]\nrun RegionSelectedCommand Regions[1]\nrun RouteSelectedCommand Routes[1]\n"
                + "run OpenInspectionCommand\n" + Start + "run CompleteAllCommand\nanswer Done\nrun CloseCommand");
            Assert.DoesNotContain("Something went wrong", route.Output);
            // After returns the output that follows that command, so the flag is checked as it
            // stands once the route is chosen.
            Assert.Contains("ShowCompleteAllButton = True", route.After("> run RouteSelectedCommand Routes[1]"));
            List<string> routeInspections;
            using (var db = route.Db())
                routeInspections = db.Table<Inspection>().ToList().Select(i => i.UniqueID).ToList();
            // The server's inspections are loaded into memory and kept only if their UniqueID is
            // among those on this device.
            var groups = _app.Server(db => db.Table<Inspection>().ToList().Where(i => routeInspections.Contains(i.UniqueID)).Select(i => i.InspectionGroupID).ToList());
            // Exactly two inspections must share one positive group ID. The message lists the IDs
            // if the check fails.
            Assert.True(groups.Count == 2 && groups[0] > 0 && groups[1] == groups[0], string.Join(", ", groups));
        }

        /// <summary>
        /// The Reverse inspection of the River Road route, made a point at chainage 50, on a road whose Reverse location is gone and
        /// whose Forward one runs in two sections (100 to 1000, 1000 to 2500): reflected, it falls 50 into the second section.
        /// </summary>
        [Fact]
        public void APointInspectionWithoutALocationOnItsCarriagewayIsPlacedOnTheOtherWhereItsChainageFalls()
        {
            var folder = _app.LoggedIn();
            // Creates the route's inspections on the device and pauses them, so they exist for the
            // edits below.
            _app.Run(folder, "set SelectedTabIndex 2\nrun AddNewInspectionCommand\nrun AssetTypeSelectedCommand AssetTypes[0]\nrun RegionSelectedCommand Regions[1]\nrun RouteSelectedCommand Routes[1]\n"
                + "run OpenInspectionCommand\n" + Start + PauseAndClose);
            // Makes the Reverse inspection (Carriageway 1) a point at chainage 50 and removes
            // location 4. Location 3 is redrawn as the 100 to 1000 section, and location 5 is
            // added as the 1000 to 2500 section of asset 3, on carriageway 0.
            AppHarness.Change(folder, "update Inspection set ChainageFrom = 50, ChainageTo = null, EntireRoad = 0 where Carriageway = 1", "delete from AssetLocation where _id = 4",
                "update AssetLocation set ChainageFrom = 100, ChainageTo = 1000, Location = X'0102000000020000001F85EB51B81E62408A1F63EE5AEA42C01F85EB51B81E624008AC1C5A64EB42C0' where _id = 3",
                "insert into AssetLocation (_id, AssetID, Carriageway, Status, UniqueID, ChainageFrom, ChainageTo, Location) values (5, 3, 0, 0, 'split', 1000, 2500, X'0102000000020000001F85EB51B81E624008AC1C5A64EB42C01F85EB51B81E624085EB51B81EED42C0')");
            int reverse;
            // A DeviceRun with an empty script is used here only to open the folder's database.
            using (var db = new DeviceRun(folder, "").Db())
                reverse = db.Table<Inspection>().Single(i => i.Carriageway == 1)._id;

            // The search lists only that inspection, so index 0 opens it. The show prints the
            // first location's coordinates from the second view model in the list.
            var run = _app.Run(folder, SearchFor(reverse) + "run InspectionEditIndexCommand 0\nshow InspectionViewModelList[1].Locations[0].Geometry.Coordinates");

            // Takes the text after ", " up to ")", so this relies on latitude being printed
            // second. Invariant culture makes the decimal point parse the same way on any machine
            // locale.
            var latitude = double.Parse(run.After("> show InspectionViewModelList[1].Locations[0].Geometry.Coordinates").Split(", ")[1].Split(')')[0], System.Globalization.CultureInfo.InvariantCulture);
            // The latitude must fall inside a narrow window where the reflected chainage lands.
            // The value is printed if it does not.
            Assert.True(latitude < -37.8391 && latitude > -37.8400, latitude.ToString());

            // With no location left on either carriageway, the point is not placed and the rest of the map is still shown.
            AppHarness.Change(folder, "delete from AssetLocation where AssetID = 3");
            // The same inspection is opened again after every location of asset 3 has been
            // deleted.
            var unplaced = _app.Run(folder, SearchFor(reverse) + "run InspectionEditIndexCommand 0\n");
            // The error text must not appear, which shows that the map still loads without the
            // point.
            Assert.DoesNotContain("unable to show your locations", unplaced.Output);
        }

        [Fact]
        public void APausedInspectionIsListedAndResumedWithItsAnswers()
        {
            var folder = _app.LoggedIn();
            // Only task 2 is ticked before the pause, so the later resume can check that this
            // answer was kept.
            var paused = _app.Run(folder, NewRoadInspection + Start + "set TaskGroups[0].Tasks[1].CustomBit true\n" + PauseAndClose + "show InspectionsList");
            var inspection = OnlyInspection(paused);

            // Paused inspections appear in the list as "Inspection - id - code name".
            Assert.Contains($"Inspection - {inspection._id} - RD-0001 Main Street", paused.After("> show InspectionsList"));
            // A row header under Road, with an answer for it and for its one row, as a route's inspections have.
            AppHarness.Change(folder, "insert into InspectionTaskLog (_id, InspectionTaskID, Status, InspectionTypeID, Name, SortOrder, ContractID, FieldType, Required, Display, ParentID, Job, Expert, Photo) values (902, 902, 0, 1, 'Kerb', 3, 1, 9, 0, 1, 6, 0, 0, 0)",
                "insert into InspectionTaskLog (_id, InspectionTaskID, Status, InspectionTypeID, Name, SortOrder, ContractID, FieldType, Required, Display, ParentID, Job, Expert, Photo) values (903, 903, 0, 1, 'Kerb damaged', 1, 1, 1, 0, 1, 902, 0, 0, 0)",
                $"insert into InspectionAction (_id, Name, InspectionID, InspectionUniqueID, InspectionTaskID, Status, UniqueID, InspectionDate) values (902, 'Kerb', {inspection._id}, '{inspection.UniqueID}', 902, 0, 'kerb-902', 1), (903, 'Kerb damaged', {inspection._id}, '{inspection.UniqueID}', 903, 0, 'kerb-903', 1)");
            // The user who paused it is not on this device.
            AppHarness.Change(folder, "update InspectionStatus set ModifiedUserID = 999");
            // The list is searched by ID, the inspection is opened, its tasks are printed, and
            // then it is resumed (with OK to the prompt), filled, completed and closed.
            var resumed = _app.Run(folder, SearchFor(inspection._id) + "run InspectionEditIndexCommand 0\nshow TaskGroups[0].Tasks\nrun StartOrResumeWithConfirmCommand\nanswer OK\n" + FillTasks + CompleteAndClose);

            // Keeps only the show's block, up to the next echoed command.
            var tasks = resumed.After("> show TaskGroups[0].Tasks").Split("\n> ")[0];
            // Splits the block into its task entries. Single means the inserted row header appears
            // once, not once more for its stored answer.
            Assert.Single(tasks.Split("\n  [").Where(task => task.Contains("FieldType=RowHeader")));
            Assert.Contains("? Resume: Are you sure you want to resume this Road defect inspection?", resumed.Output);
            // Resuming an inspection paused by a user who is not on the device must not raise an
            // exception.
            Assert.DoesNotContain("[exception]", resumed.Output);
            using (var db = resumed.Db())
            {
                // The order is started, paused, resumed, completed.
                Assert.Equal(new[] { 1, 2, 3, 5 }, Statuses(db, inspection.UniqueID));
                // The potholes tick given before the pause survives the resume.
                Assert.True(Actions(db, inspection.UniqueID).Single(a => a.InspectionTaskID == 2).CustomBit);
            }
        }

        /// <summary>A multi-select task matched to the road's surfaces starts with the surfaces the road has stored, and only those, ticked.</summary>
        [Fact]
        public void AMultiSelectTaskStartsWithTheAssetsStoredItemsTicked()
        {
            // Each insert below is keyed to the seed's road type, contract and reference list, so
            // IDs 901 are chosen to stay clear of seed rows.
            var folder = _app.LoggedIn();
            // Adds a multi-select asset field, a task bound to it through AssetDefinitionID, and
            // one stored item (reference item 5) for asset 1.
            AppHarness.Change(folder, "insert into AssetDefinition (_id, Status, AssetTypeID, FieldName, DisplayName, FieldType, ReferenceID, Display) values (901, 0, 1, 'Surfaces', 'Surfaces', 5, 2, 1)",
                "insert into InspectionTaskLog (_id, InspectionTaskID, Status, InspectionTypeID, Name, SortOrder, ContractID, FieldType, Required, ReferenceID, Display, ParentID, Job, Expert, Photo, AssetDefinitionID) values (901, 901, 0, 1, 'Surfaces', 3, 1, 5, 0, 2, 1, 6, 0, 0, 0, 901)",
                "insert into AssetReferenceItem (_id, Status, AssetID, AssetDefinitionID, ReferenceItemID) values (901, 0, 1, 901, 5)");
            // The task list is printed before the inspection starts, and then the unstarted
            // inspection is stopped.
            var run = _app.Run(folder, NewRoadInspection + "show TaskGroups[0].Tasks\nrun StopInspectionCommand\nanswer OK");

            // Only Gravel is ticked, and it is matched on task 901.
            Assert.Contains("CustomReferenceItemNames=\"Gravel\", TaskID=901", run.Output);
            // Stopped before it starts, the new inspection is removed without an error.
            Assert.Contains("  Inspections = 0 items", run.After("> answer OK"));
            using (var db = run.Db())
                Assert.DoesNotContain(db.Table<Log>().ToList(), l => l.ActionTaken.StartsWith("Unable to stop inspection"));
        }

        /// <summary>An inspection is not started without its asset or with a stretch of road outside the asset, nor completed with a required task unanswered; the field at fault is marked.</summary>
        [Theory]
        [InlineData(NewRoadInspectionWithoutAsset + Start, "Asset", new int[0])]
        [InlineData(NewRoadInspection + Start + "run CompleteInspectionCommand\n", "Tasks", new[] { 1 })]
        [InlineData(NewRoadInspection + PartOfTheRoad + "set ChainageFromString 900\nset ChainageToString 800\n" + Start, "EndDistancePast", new int[0])]
        [InlineData(NewRoadInspection + PartOfTheRoad + "run ShowEndLocationToggleCommand\nset ChainageFromString 1300\n" + Start, "StartDistancePast", new int[0])]
        public void AnInspectionMissingWhatItNeedsKeepsItsStatus(string script, string field, int[] statuses)
        {
            // Each InlineData row gives a script that leaves out something needed. Without an
            // asset, nothing starts. With the required task unanswered, the inspection starts but
            // does not complete, so only status 1 is stored. With From 900 and To 800, or From
            // 1300 with the end location shown, the stretch is rejected before the start.
            var run = _app.Run(_app.LoggedIn(), script);

            // The trailing newline makes the field name match exactly, so "Asset" cannot match a
            // longer name that begins with it.
            Assert.Contains($"  InvalidField = {field}\n", run.Output);
            // The chainage display must not fail with a null reference for any of the rows.
            Assert.DoesNotContain("Chainage = \"<NullReferenceException>\"", run.Output);
            // An inspection that never started has no status rows, so the expected array for those
            // rows is empty.
            using (var db = run.Db())
                Assert.Equal(statuses, db.Table<InspectionStatus_>().ToList().OrderBy(s => s.StatusDate).Select(s => s.InspectionStatus));
        }

        /// <summary>
        /// The first row turns on completed inspections in the filter, which stays on after the
        /// search is cleared. The second row searches by ID through the {0} placeholder, and
        /// clearing that search hides the inspection again.
        /// </summary>
        [Theory]
        [InlineData("run OpenInspectionFilterCommand\nrun AssetTypeCompleteCommand 1\nrun CloseCommand\n", true)]
        [InlineData("run OpenInspectionSearchCommand\nrun PopulateAssetTypeFunction\nrun AssetTypeSelectedCommand AssetTypes[2]\nrun AssetSelectedCommand Assets[1]\nrun AssetTypeSelectedCommand AssetTypes[0]\nset InspectionIDString {0}\nrun SearchCommand\n", false)]
        public void ACompletedInspectionIsListedOnlyWhenTheFilterOrASearchAsksForIt(string showCompleted, bool listedAfterClearingTheSearch)
        {
            var folder = _app.LoggedIn();
            // The completed inspection exists before the list is looked at.
            var inspection = OnlyInspection(_app.Run(folder, NewRoadInspection + Start + FillTasks + CompleteAndClose));
            var listed = $"Inspection - {inspection._id} - RD-0001 Main Street";

            // string.Format puts the inspection's ID into the search row's {0}. The filter row has
            // no placeholder and is unchanged.
            var run = _app.Run(folder, "set SelectedTabIndex 2\nshow InspectionsList\n" + string.Format(showCompleted, inspection._id) + "show InspectionsList\nrun ClearSearchCommand\nshow InspectionsList");

            // The parts split at each show are: [1] the default list, [2] the list after the
            // filter or search, [3] the list after the search is cleared.
            var lists = run.Output.Split("> show InspectionsList");
            Assert.DoesNotContain(listed, lists[1]);
            Assert.Contains(listed, lists[2]);
            Assert.Equal(listedAfterClearingTheSearch, lists[3].Contains(listed));
        }

        [Fact]
        public void TheContractOfAnInspectionSearchStaysChosenWhenTheSearchIsReopened()
        {
            // Chooses Contracts[1] and searches, then reopens the search and populates the
            // contracts again.
            var run = _app.Run(_app.LoggedIn(), "set SelectedTabIndex 2\nrun OpenInspectionSearchCommand\nrun PopulateContractFunction\nrun ContractSelectedCommand Contracts[1]\nrun SearchCommand\n"
                + "run OpenInspectionSearchCommand\nrun PopulateContractFunction");

            // The reopened search still shows the chosen contract.
            Assert.Contains("  SelectedContract = North Roads Maintenance", run.After("> run OpenInspectionSearchCommand"));
            // Populating the contracts again must not clear the choice.
            Assert.DoesNotContain("SelectedContract = null", run.After("> run PopulateContractFunction"));
        }

        [Fact]
        public void PartOfARoadIsInspectedFromWhereTheUserStandsToAChainageTyped()
        {
            // The two fixes lie along one latitude, with the start at 144.9630 and the end at
            // 144.9650. The typed 800 then replaces the end chainage worked out from the fix.
            var run = _app.Run(_app.LoggedIn(), NewRoadInspection + PartOfTheRoad + "location -37.8100 144.9630\nrun DetermineClosestChainageFromOnSelectedAssetCommand\n"
                + "location -37.8100 144.9650\nrun DetermineClosestChainageToOnSelectedAssetCommand\nset ChainageToString 800\nrun PopulateStartPointFunction\nshow StartPoints\n" + Start + PauseAndClose);

            // The start points for the stretch are printed and must list the road's west end
            // first.
            Assert.Contains("  [0] Main St west end", run.After("> show StartPoints"));
            // The second fix gives chainage 494 before any value is typed.
            Assert.Contains("  ChainageToString = \"494\"", run.After("> run DetermineClosestChainageToOnSelectedAssetCommand"));
            var inspection = OnlyInspection(run);
            var stored = _app.Server(db => db.Table<Inspection>().Single(i => i.UniqueID == inspection.UniqueID));
            // On the device and the server alike, the start is the chainage where the user stood
            // (between 250 and 400) and the end is exactly the typed 800.
            foreach (var i in new[] { inspection, stored })
                Assert.True(!i.EntireRoad && i.ChainageFrom > 250 && i.ChainageFrom < 400 && i.ChainageTo == 800, $"{i.EntireRoad} {i.ChainageFrom} {i.ChainageTo}");
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TrackingWhileInspectingRecordsTheStretchOfRoadCovered(bool tracking)
        {
            // Three fixes eastward along one latitude. Tracking is turned on, and confirmed, only
            // in the true case.
            var run = _app.Run(_app.LoggedIn(), NewRoadInspection + Start + (tracking ? "run ToggleTrackingCommand\nanswer Yes\n" : "")
                + "location -37.8100 144.9610\nlocation -37.8100 144.9630\nlocation -37.8100 144.9650\n" + PauseAndClose);

            var inspection = OnlyInspection(run);
            using (var db = run.Db())
            {
                // A status 7 location entry is stored whether or not tracking is on.
                Assert.Contains(7, Statuses(db, inspection.UniqueID));
                var covered = db.Table<InspectionTracking>().ToList();
                // With tracking, there is one covered stretch from 0 to a point between 400 and
                // 500. Without it, there is none.
                Assert.Equal(tracking, covered.Count == 1 && covered[0].ChainageFrom == 0 && covered[0].ChainageTo > 400 && covered[0].ChainageTo < 500);
            }
            // The server holds the same number of tracking rows, 1 or 0, for the uploaded
            // inspection.
            Assert.Equal(tracking ? 1 : 0, _app.Server(db =>
            {
                var id = db.Table<Inspection>().Single(i => i.UniqueID == inspection.UniqueID)._id;
                return db.Table<InspectionTracking>().Count(t => t.InspectionID == id);
            }));
        }

        [Fact]
        public void AJobRaisedFromAnInspectionIsLinkedToItAndListedOnIt()
        {
            // A job is raised from the running inspection at the current fix, with category,
            // intervention, quantity 2 and priority chosen. It is saved, assigned to a user,
            // confirmed, and then the jobs list is viewed.
            var run = _app.Run(_app.LoggedIn(), NewRoadInspection + Start + "run AddNewJobForAssetTypeCommand JobAssetTypes[0]\n"
                + "location -37.8100 144.9630\nrun UseCurrentLocationCommand\nrun ActivityCategorySelectedCommand ActivityCategories[0]\n"
                + "run InterventionSelectedCommand Interventions[0]\nset EstimatedQuantity 2\nrun PrioritySelectedCommand Priorities[2]\n"
                + "run SaveCommand\nrun AssignedUserSelectedCommand CompaniesAndUsers[1]\nrun ConfirmSaveCommand\nrun ViewJobsCommand\nshow JobsList");

            Assert.Contains("  FromInspection = ", run.Output);
            Assert.Contains("  JobCount = \"1\"", run.Output);
            var inspection = OnlyInspection(run);
            Job job;
            using (var db = run.Db())
                job = db.Table<Job>().Single(j => j.InspectionUniqueID == inspection.UniqueID);
            // The job takes the inspection's asset 1, intervention 1, assigned user 2 and quantity
            // 2. The m makes the literal decimal so the tuples compare equal.
            Assert.Equal((1, 1, 2, 2m), (job.AssetID, job.InterventionID, job.AssignedUserID, job.Quantity));
            Assert.Contains($"Job - {job._id} - RD-0001", run.After("> show JobsList"));

            // A Reverse River Road inspection takes the Reverse chainages closest to the fixes; a job raised from it takes
            // its carriageway, where the user stands mapped across to it.
            var reverse = _app.Run(_app.LoggedIn(), NewRoadInspectionWithoutAsset.Replace("Regions[0]", "Regions[1]") + "run PopulateAssetNoProximityFunction\nrun AssetSelectedCommand Assets[0]\nrun ReverseSelectedCommand\n" + PartOfTheRoad
                + "location -37.8440 144.9600\nrun DetermineClosestChainageFromOnSelectedAssetCommand\nlocation -37.8340 144.9600\nrun DetermineClosestChainageToOnSelectedAssetCommand\n" + Start
                + "location -37.8400 144.9601\nrun AddNewJobForAssetTypeCommand JobAssetTypes[0]\n");
            // The job opened from the Reverse inspection starts on the Reverse carriageway.
            Assert.Contains("  SelectedCarriageway = Reverse", reverse.After("> run AddNewJobForAssetTypeCommand JobAssetTypes[0]"));
            // The fixes at -37.8440 and -37.8340 are mapped to Reverse chainages 943 and 2056.
            Assert.Contains("  ChainageDescription = \"Chainage from 943 to 2056 Reverse\"", reverse.After("> run DetermineClosestChainageToOnSelectedAssetCommand"));
        }

        [Fact]
        public void ASurveillanceInspectionOfAJobIsCompletedAndUploaded()
        {
            // The job menu's Inspect Job option opens a surveillance inspection, which is
            // completed and closed without filling anything.
            var run = _app.Run(_app.LoggedIn(), "set SelectedTabIndex 1\nrun JobsList[0].JobMenuCommand\nanswer Inspect Job\n"
                + "run CompleteInspectionCommand\nanswer OK\nrun CloseCommand");

            Assert.Contains("  SurveillanceParentLabel = \"Linked to Job:\"", run.Output);
            // The surveillance inspection has type 3 and carries the job and its contract.
            var inspection = OnlyInspection(run, 3);
            Assert.Equal((1, 1), (inspection.JobID, inspection.ContractID));
            using (var db = run.Db())
                Assert.Equal(new[] { 1, 5 }, Statuses(db, inspection.UniqueID));
            // The job link reaches the server.
            Assert.Equal(1, _app.Server(db => db.Table<Inspection>().Single(i => i.UniqueID == inspection.UniqueID).JobID));
        }

        /// <summary>A document attached to a running inspection is linked to it on the server; without the right to manage the inspection's documents, none can be added.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ADocumentIsAttachedToAnInspectionOnlyWithTheRightToManageItsDocuments(bool allowed)
        {
            var folder = _app.LoggedIn();
            var note = Path.Combine(folder, "note.txt");
            File.WriteAllText(note, "Cones left at the north end.");
            if (!allowed)
                AppHarness.Change(folder, "update ACLItemActionPermission set Allowed = 0 where ACLItemActionID = (select _id from ACLItemAction where AclItemID = 2 and Name = 'Device - Manage Documents')");

            // The file is picked by typing its path at the browse prompt.
            var run = _app.Run(folder, NewRoadInspection + Start + $"run AddCommand\nanswer Just users in my organisation\nanswer Browse for file\nanswer {note}\n" + PauseAndClose);

            // When the action is denied, the harness prints that the command cannot run, and it
            // prints this only in that case.
            Assert.Equal(!allowed, run.Output.Contains("AddCommand can't run now."));
            var inspection = OnlyInspection(run);
            // Exactly one document row exists on the server when allowed, and none when denied.
            Assert.Equal(allowed ? 1 : 0, _app.Server(db => db.Table<InspectionDocument>().Count(d => d.InspectionID == inspection._id)));
        }

        /// <summary>
        /// A document added to a new route inspection is linked to it once when it is started (saving its group) and then saved
        /// and closed, which the menu offers once the contract has a workflow for the type that the user may edit.
        /// </summary>
        [Fact]
        public void ADocumentAddedToANewRouteInspectionIsLinkedOnceWhenItIsStartedThenSavedAndClosed()
        {
            var folder = _app.LoggedIn();
            var note = Path.Combine(folder, "note.txt");
            File.WriteAllText(note, "Cones left at the north end.");
            // Turns off the map at start, gives contract 2 a workflow for inspection type 1, and
            // grants group 1 the Edit Workflow action. Together these let the menu offer quick
            // save and close.
            AppHarness.Change(folder, "insert into Setting (_id, SystemUserID, Name, Value, Status) values (900, 1, 'Show Inspection Map on Start', '0', 0)",
                "insert into ContractSetting (_id, ContractID, Name, Value, Status, ModifiedUserID) values (60, 2, 'WorkflowIDforInspectionType_1', '1', 0, 1)",
                "insert into AclItemAction (_id, Name, AclItemID, Status) values (140, 'Device - Edit Workflow', 2, 0)", "insert into ACLItemActionPermission (_id, ACLItemActionID, ACLGroupID, Allowed, Status) values (140, 140, 1, 1, 0)");

            // The document is added before the start, so linking it is deferred until the
            // inspection is saved at start.
            var run = _app.Run(folder, "set SelectedTabIndex 2\nrun AddNewInspectionCommand\nrun AssetTypeSelectedCommand AssetTypes[0]\nrun RegionSelectedCommand Regions[1]\nrun RouteSelectedCommand Routes[1]\n"
                + $"run OpenInspectionCommand\nrun AddCommand\nanswer Just users in my organisation\nanswer Browse for file\nanswer {note}\n" + Start + "run SaveAndCloseCommand");
            // The flag is read after the start's OK.
            Assert.Contains("CanQuickSaveAndClose = True", run.After("> answer OK"));

            // One row means the start and the save-and-close did not each link the document again.
            using (var db = run.Db())
                Assert.Equal(1, db.Table<InspectionDocument>().Count());
        }

        [Fact]
        public void AModuleAddedToANewInspectionIsSavedWithItWhenItStarts()
        {
            var folder = _app.LoggedIn();
            // A module named Culvert 12 is added and saved before the parent starts, so it is kept
            // only when the parent is saved.
            var run = _app.Run(folder, NewRoadInspection + "run AddNewInspectionCommand\nset InspectionName Culvert 12\nrun SaveAndCloseCommand\nshow InspectionsList\n" + Start + PauseAndClose);

            Assert.Contains("  Title = \"Drainage module\"", run.Output);
            Assert.Contains("- Culvert 12", run.After("> show InspectionsList"));
            var parent = OnlyInspection(run);
            var module = OnlyInspection(run, 5);
            Assert.Equal("Culvert 12", module.Name);
            using (var db = run.Db())
            {
                // The module is linked to its parent by UniqueID on the device.
                var link = db.Table<CustomModuleParent>().Single(p => p.InspectionUniqueID == module.UniqueID);
                Assert.Equal(("Inspection", parent.UniqueID), (link.SourceTableName, link.SourceTableUniqueID));
            }
            // On the server, the link carries the parent's ID as SourceTableID.
            Assert.Equal(parent._id, _app.Server(db => db.Table<CustomModuleParent>().Single(p => p.InspectionUniqueID == module.UniqueID).SourceTableID));

            // Under the saved inspection, Save & Close saves the module and closes its editor.
            var saved = _app.Run(folder, SearchFor(parent._id) + "run InspectionEditIndexCommand 0\nback\nback\nrun AddNewInspectionCommand\nset InspectionName Culvert 13\nrun SaveAndCloseCommand\nanswer OK\nshow InspectionsList");

            Assert.Contains("- Culvert 13", saved.After("> show InspectionsList"));
        }

        [Fact]
        public void DuplicatingAnInspectionFromTheMenuStartsANewOneWithItsAssetAndAnswers()
        {
            var folder = _app.LoggedIn();
            // Task answers are given and the inspection is paused, so there are values to copy.
            var original = OnlyInspection(_app.Run(folder, NewRoadInspection + Start + FillTasks + PauseAndClose));

            // Duplicate is chosen from the listed inspection's menu, and the copy is started and
            // paused.
            var run = _app.Run(folder, SearchFor(original._id) + "run InspectionMenuByObjectCommand InspectionsList[0]\nanswer Duplicate\n" + Start + PauseAndClose);

            Assert.Contains("[loading] Duplicating values...", run.Output);
            Assert.Contains(". Add Planned Resource\n", run.Output);
            using (var db = run.Db())
            {
                // The copy is the one inspection whose UniqueID differs from the original's.
                var copy = db.Table<Inspection>().ToList().Single(i => i.UniqueID != original.UniqueID);
                Assert.Equal((1, 1), (copy.AssetID, copy.InspectionTypeID));
                // The copy has its own history: started, then paused.
                Assert.Equal(new[] { 1, 2 }, Statuses(db, copy.UniqueID));
                // Each answer is compared by task, reference item and tick, in task order.
                Assert.Equal(Actions(db, original.UniqueID).Select(a => (a.InspectionTaskID, a.CustomReferenceItemID, a.CustomBit)), Actions(db, copy.UniqueID).Select(a => (a.InspectionTaskID, a.CustomReferenceItemID, a.CustomBit)));
            }
        }

        /// <summary>From the Jobs tab, job 1 put in a new Works package (custom module) named Stage 1, whose editor stays open.</summary>
        const string JobToNewModule = "set SelectedTabIndex 1\nrun JobsList[0].JobMenuCommand\nanswer Add to Custom Module\nrun ItemTypeSelectedCommand ItemTypes[0]\n"
            + "run NewSelectedCommand\nrun AddItemCommand\nset InspectionName Stage 1\n";

        /// <summary>The link of job 1 to its custom module, on the device and on the server.</summary>
        static (CustomModuleLink Device, CustomModuleLink Server) JobLink(AppHarness app, DeviceRun run)
        {
            // Single on the device requires exactly one module link in total.
            CustomModuleLink link;
            using (var db = run.Db())
                link = db.Table<CustomModuleLink>().ToList().Single();
            // The server row is found by the device link's UniqueID.
            return (link, app.Server(db => db.Table<CustomModuleLink>().Single(l => l.UniqueID == link.UniqueID)));
        }

        [Fact]
        public void AJobAddedToANewCustomModuleIsLinkedToItOnTheDeviceAndTheServer()
        {
            // Stopping the module's editor and syncing uploads the link.
            var run = _app.Run(_app.LoggedIn(), JobToNewModule + "show ContentsList\nrun StopInspectionCommand\nrun StartSyncCommand");

            Assert.Contains("  Title = \"Add Job to a Custom Module\"", run.Output);
            Assert.Contains("  [0] Job - 1 - RD-0001 - Main Street", run.After("> show ContentsList"));
            var module = OnlyInspection(run, 4);
            Assert.Equal("Stage 1", module.Name);
            var (device, server) = JobLink(_app, run);
            foreach (var link in new[] { device, server })
                Assert.Equal((module.UniqueID, "Job", 1, 0), (link.InspectionUniqueID, link.SourceTableName, link.SourceTableID, link.Status));
        }

        [Fact]
        public void AJobOpenedFromACustomModuleAndRemovedFromItIsUnlinked()
        {
            // The job is opened from the module's contents and closed, more items are added, and
            // then the job is removed through its own menu before the sync.
            var run = _app.Run(_app.LoggedIn(), JobToNewModule + "run OpenContentItemCommand ContentsList[0]\nrun CloseCommand\nrun AddItemsCommand\nanswer OK\nrun CloseCommand\n"
                + "run ContentsList[0].JobMenuCommand\nanswer Remove from Custom Module\nanswer OK\nrun StopInspectionCommand\nrun StartSyncCommand");

            Assert.Contains("== EditJobTabView (EditJobTabViewModel)", run.After("> run OpenContentItemCommand ContentsList[0]"));
            Assert.Contains("  InfoText = \"0 items in the list\"", run.After("> answer Remove from Custom Module"));
            var (device, server) = JobLink(_app, run);
            // Removal sets Status to 1 on both sides and leaves the row in place, so JobLink still
            // finds exactly one.
            Assert.Equal((1, 1), (device.Status, server.Status));
        }

        [Fact]
        public void AnInspectionIsAddedToACustomModulePickedFromASearch()
        {
            var folder = _app.LoggedIn();
            // Creates and uploads the Stage 1 module first, so the search can find it.
            var module = OnlyInspection(_app.Run(folder, JobToNewModule + "run StopInspectionCommand\nrun StartSyncCommand"), 4);

            // The paused inspection is added to the module found by searching "Stage". The form
            // assignment on tab 0 is then switched on, and the module is reopened, renamed Stage
            // 2, saved, and reopened to add items.
            var run = _app.Run(folder, NewRoadInspection + Start + PauseAndClose + "run InspectionMenuByObjectCommand InspectionsList[0]\nanswer Add to Custom Module\n"
                + "run ItemTypeSelectedCommand ItemTypes[0]\nrun AddItemCommand\nanswer Stage\nshow InspectionsList\nrun InspectionEditIndexCommand 0\nrun ConfirmSelectedInspectionsCommand\nanswer OK\n"
                + "set SelectedTabIndex 0\nrun InspectionTypeForms[1].FormAssignedCommand true\nrun InspectionEditIndexCommand 0\nset InspectionName Stage 2\nrun SaveAndCloseCommand\nrun InspectionEditIndexCommand 0\nrun AddItemsCommand");

            Assert.Contains($"  [0] {module._id} - Stage 1", run.After("> show InspectionsList"));
            Assert.Contains("== AddContainerItemView", run.After("> run AddItemsCommand"));
            // Reopened from the list, the module shows its name; renamed, Save & Close saves it and closes.
            Assert.Contains("  InspectionName = \"Stage 1\"", run.Output);
            // The rename is saved on the device.
            Assert.Equal("Stage 2", OnlyInspection(run, 4).Name);
            var inspection = OnlyInspection(run);
            using (var db = run.Db())
            {
                var link = db.Table<CustomModuleLink>().Single(l => l.SourceTableName == "Inspection");
                // The inspection is the module's second item, after job 1, so its SortOrder is 2.
                Assert.Equal((module._id, module.UniqueID, inspection._id, inspection.UniqueID, 2), (link.InspectionID, link.InspectionUniqueID, link.SourceTableID, link.SourceTableUniqueID, link.SortOrder));
            }
        }

        [Theory]
        [InlineData("crew@example.com", true)]
        [InlineData("", false)]
        public void TheInspectionReportIsEmailedOnlyWhenAnAddressIsGiven(string address, bool sent)
        {
            var folder = _app.LoggedIn();
            var inspection = OnlyInspection(_app.Run(folder, NewRoadInspection + Start + PauseAndClose));

            // The address is answered at the prompt of the menu's send option.
            var run = _app.Run(folder, SearchFor(inspection._id) + $"run InspectionMenuByObjectCommand InspectionsList[0]\nanswer Send this Inspection to...\nanswer {address}");

            // The success alert appears only when an address was given.
            Assert.Equal(sent, run.Output.Contains($"[alert] Successfully sent Inspection {inspection._id} to crew@example.com"));
            // The server's request log is checked for a report request that carries this
            // inspection's ID and the address.
            Assert.Equal(sent, _app.Server(db => db.Table<SyncServer.ServerRecord>().Where(r => r.Operation == "SendInspectionPDFToEmail").ToList())
                .Any(r => r.Body.Contains($"<inspectionID>{inspection._id}</inspectionID>") && r.Body.Contains(address)));
        }
    }
}
