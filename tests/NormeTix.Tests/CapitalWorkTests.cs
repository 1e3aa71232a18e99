using System.Linq;
using NormeTix.Models;
using Xunit;

namespace NormeTix.Tests
{
    /// <summary>
    /// Capital works: the seed's "Mill Rd kerb upgrade" is Mary Lee's, so each test
    /// logs her in (on one device, as her one licence allows) and opens it from the Jobs tab, where
    /// it is due after the seed's job 1.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class CapitalWorkTests
    {
        readonly AppHarness _app;

        public CapitalWorkTests(AppHarness app)
        {
            _app = app;
        }

        const string OpenCapitalWork =
            "set Username mlee\nset Password field123\nrun LoginCommand\n" +
            "set SelectedTabIndex 1\n" +
            "run JobSelectedObjectCommand JobsList[1]\n";

        [Fact]
        public void ACapitalWorkOpensWithItsDetailsAndTasks()
        {
            var run = _app.Run(_app.NewFolder(AppHarness.Device), OpenCapitalWork + "show CapitalWorkTaskList");

            Assert.Contains("== CapitalWorkDetailView (CapitalWorkDetailViewModel)", run.Output);
            Assert.Contains("DescriptionName = \"Mill Rd kerb upgrade\"", run.Output);
            Assert.Contains("CapitalWorkTypeName = \"Kerb upgrade\"", run.Output);
            var tasks = run.After("> show CapitalWorkTaskList");
            Assert.Contains("[0] ", tasks);
            Assert.Contains("Name=\"Set out kerb line\"", tasks.Split("[1] ")[0]);
            Assert.Contains("Name=\"Pour kerb\"", tasks.Split("[1] ")[1]);
        }

        /// <summary>The changes are saved on the device; the next sync (the Jobs tab's, at a later start) uploads them.</summary>
        [Fact]
        public void ATaskIsStartedThenCompletedWithItsTimesheet()
        {
            var folder = _app.NewFolder(AppHarness.Device);
            var run = _app.Run(folder, OpenCapitalWork +
                "run OpenTaskByObjectCommand CapitalWorkTaskList[0]\n" +
                "run ChangeStatusCommand\nanswer Yes\n" +
                "run ChangeStatusCommand\nanswer Yes\n" +
                "set TimesheetSections[0].DisplayedTimesheetTypes[0].Multiplier 2\n" +
                "set TimesheetSections[0].DisplayedTimesheetTypes[0].Hours 3\n" +
                "run ConfirmCommand\nanswer OK");
            // The capital work and its task have a place on the device (Main Street's line); it goes up with them and stays.
            AppHarness.Change(folder, "update CapitalWork set Location = (select Location from AssetLocation where _id = 1)", "update CapitalWorkTask set Location = (select Location from AssetLocation where _id = 1) where _id = 1");
            _app.Run(folder, "set SelectedTabIndex 1");

            Assert.Contains("TaskStatusName = \"IN PROGRESS\"", run.Output);
            Assert.Contains("== TimesheetView (TimesheetViewModel)", run.Output);
            Assert.Contains("CompletedTask = \"1 task has been completed\"", run.Output);
            var task = _app.Server(db => db.Table<CapitalWorkTask>().Single(t => t._id == 1));
            Assert.NotNull(task.ActualStart);
            Assert.NotNull(task.ActualFinish);
            Assert.NotNull(task.Location);
            Assert.NotNull(_app.Server(db => db.Table<CapitalWork>().Single(c => c._id == 1).Location));
            using (var db = run.Db())
            {
                var capitalWork = db.Table<CapitalWork>().Single(c => c._id == 1);
                var deviceTask = db.Table<CapitalWorkTask>().Single(t => t._id == 1);
                Assert.NotNull(capitalWork.Location);
                // The task keeps its geometry (not an empty blob), and neither goes up again at the next sync.
                Assert.NotEmpty(deviceTask.Location);
                Assert.True(capitalWork.Modified <= capitalWork.LastSync, $"capital work Modified {capitalWork.Modified} > LastSync {capitalWork.LastSync}");
                Assert.True(deviceTask.Modified <= deviceTask.LastSync, $"task Modified {deviceTask.Modified} > LastSync {deviceTask.LastSync}");
            }
            var timesheet = _app.Server(db => db.Table<Timesheet>().Single(t => t.SourceTableName == "CapitalWorkTask" && t.SourceTableID == 1));
            var item = _app.Server(db => db.Table<TimesheetItem>().Single(i => i.TimesheetID == timesheet._id));
            Assert.Equal((1, 3, 2), (item.TimesheetTypeID, item.Hours, item.Multiplier));
        }

        [Fact]
        public void ATaskAfterAHoldPointWaitsForIt()
        {
            var run = _app.Run(_app.NewFolder(AppHarness.Device), OpenCapitalWork + "run OpenTaskByObjectCommand CapitalWorkTaskList[1]\nrun ChangeStatusCommand");

            Assert.Contains("TaskName = \"Pour kerb\"", run.Output);
            Assert.Contains("[alert] Hold Point Active: You may not start this task until all previous hold points have passed.", run.Output);
            Assert.Null(_app.Server(db => db.Table<CapitalWorkTask>().Single(t => t._id == 2).ActualStart));
            // Quitting with the task open ends the app as its process ends: no result comes back to the task list.
            Assert.DoesNotContain("[exception]", run.Output);
        }
    }
}
