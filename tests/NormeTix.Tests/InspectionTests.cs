using System.Linq;
using NormeTix.Models;
using Xunit;

namespace NormeTix.Tests
{
    /// <summary>
    /// Jobs 39–51 (inspections) as jsmith does them on the device. Jobs 52 (CoPilot quick job) and
    /// 53 (AutoPilot camera) rest on iOS services (IFlicService, speech, the camera overlay) that
    /// the Android app has no view or service for, so they have no test.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class InspectionTests
    {
        readonly AppHarness _app;

        public InspectionTests(AppHarness app)
        {
            _app = app;
        }

        /// <summary>From the Inspections tab, a new Road inspection in the North region of Main Street (RD-0001).</summary>
        const string NewRoadInspection = "set SelectedTabIndex 2\nrun AddNewInspectionCommand\nrun AssetTypeSelectedCommand AssetTypes[0]\n"
            + "run RegionSelectedCommand Regions[0]\nrun PopulateAssetNoProximityFunction\nrun AssetSelectedCommand Assets[0]\n";

        const string Start = "run StartInspectionCommand\nanswer OK\n";

        /// <summary>Overall condition (required) is Poor, Potholes found is ticked.</summary>
        const string FillTasks = "set TaskGroups[0].Tasks[0].SelectedReferenceItem TaskGroups[0].Tasks[0].ReferenceItemModels[2]\n"
            + "set TaskGroups[0].Tasks[1].CustomBit true\n";

        /// <summary>Completes and closes the inspection; the list it returns to syncs.</summary>
        const string CompleteAndClose = "run CompleteInspectionCommand\nanswer OK\nrun CloseCommand\n";

        /// <summary>Closing a running inspection pauses it, once the user agrees.</summary>
        const string PauseAndClose = "run CloseCommand\nanswer OK\n";

        /// <summary>
        /// The statuses (1 started, 2 paused, 3 resumed, 5 completed, 7 location) of the inspection
        /// with this UniqueID, in the order they were given, on the device or the server.
        /// </summary>
        static int[] Statuses(SQLite.SQLiteConnection db, string inspectionUniqueId)
        {
            var id = db.Table<Inspection>().Single(i => i.UniqueID == inspectionUniqueId)._id;
            return db.Table<InspectionStatus_>().Where(s => s.InspectionID == id).OrderBy(s => s._id).ToList().Select(s => s.InspectionStatus).ToArray();
        }

        /// <summary>The task answers of the inspection with this UniqueID, by task, on the device or the server.</summary>
        static System.Collections.Generic.List<InspectionAction> Actions(SQLite.SQLiteConnection db, string inspectionUniqueId)
        {
            var id = db.Table<Inspection>().Single(i => i.UniqueID == inspectionUniqueId)._id;
            return db.Table<InspectionAction>().Where(a => a.InspectionID == id && a.Status == 0).OrderBy(a => a.InspectionTaskID).ToList();
        }

        [Fact]
        public void ARoadInspectionIsStartedFilledAndCompletedOnTheDeviceAndReachesTheServer()
        {
            var run = _app.Run(_app.LoggedIn(), NewRoadInspection + Start + FillTasks + CompleteAndClose);

            Inspection inspection;
            using (var db = run.Db())
            {
                inspection = db.Table<Inspection>().Single();
                Assert.Equal((1, 1, 1, true), (inspection.AssetID, inspection.ContractID, inspection.InspectionTypeID, inspection.EntireRoad));
                Assert.Equal(new[] { 1, 5 }, Statuses(db, inspection.UniqueID));
                var actions = Actions(db, inspection.UniqueID);
                Assert.Equal((1, 3, 2, true), (actions[0].InspectionTaskID, actions[0].CustomReferenceItemID, actions[1].InspectionTaskID, actions[1].CustomBit));
            }
            var (statuses, answers) = _app.Server(db => (Statuses(db, inspection.UniqueID), Actions(db, inspection.UniqueID)));
            Assert.Equal(new[] { 1, 5 }, statuses);
            Assert.Equal((3, true), (answers[0].CustomReferenceItemID, answers[1].CustomBit));
        }
    }
}
