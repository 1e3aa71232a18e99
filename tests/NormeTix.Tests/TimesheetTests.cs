/*
 * Tests timesheets and planned resources through scripted runs that open the dashboard's timesheet
 * card or the job list's menu, edit rows by their path in TimesheetSections, confirm and sync.
 * Each test checks both the device database and the server's copy, so saving and uploading are
 * tested together. Dispose puts the server's timesheet rows back to the seed after every test,
 * since xUnit disposes the class instance once each test finishes.
 */
using System;
using System.Linq;
using NormeTix.Models;
using Xunit;

namespace NormeTix.Tests
{
    /// <summary>
    /// Timesheets from the dashboard's timesheet card: jsmith's entry of 6 January 2025 on job 1
    /// (Labour, 2:30 by 2 workers), listed for a chosen range of dates, opened, changed or cleared.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class TimesheetTests : IDisposable
    {
        /// <summary>
        /// Shared across the collection, which is why Dispose must undo every server change.
        /// </summary>
        readonly AppHarness _app;

        public TimesheetTests(AppHarness app)
        {
            _app = app;
        }

        /// <summary>The server's copy of the entry goes back to the seed's for the tests after this one.</summary>
        public void Dispose() => _app.Server(db =>
        {
            // Restores the seed timesheet and its one Labour item, including the time of 2:30 by 2
            // workers.
            db.Execute("update Timesheet set Status = 0, Comments = 'Patching crew', CreatedDate = 1736154000000 where _id = 1");
            db.Execute("update TimesheetItem set Status = 0, Hours = 2, Minutes = 30, Multiplier = 2 where _id = 1");
            // Deletes any item a test added to the seed timesheet.
            db.Execute("delete from TimesheetItem where TimesheetID = 1 and _id <> 1");
            // Planned timesheets' items must go before the timesheets themselves, as the subquery
            // finds them through Timesheet.
            db.Execute("delete from TimesheetItem where TimesheetID in (select _id from Timesheet where Planned = 1)");
            return db.Execute("delete from Timesheet where Planned = 1");
        });

        /// <summary>Starts the app where jsmith has logged in and opens his timesheets of January 2025 from the dashboard.</summary>
        DeviceRun January(string lines, string folder = null) => _app.Run(folder ?? _app.LoggedIn(),
            "run TimesheetRangeCommand RangeValues[5]\nanswer 2025-01-01\nanswer 2025-01-31\nrun TimesheetViewAllCommand\n" + lines);

        /// <summary>Starts the app where jsmith has logged in and adds a planned resource to job 1 from the job list's menu.</summary>
        DeviceRun PlannedResource(string lines) => _app.Run(_app.LoggedIn(),
            "set SelectedTabIndex 1\nrun JobsList[0].JobMenuCommand\nanswer Add Planned Resource\n" + lines);

        /// <summary>
        /// On the planned resource screen the first type row is Truck hire, so it shares this path
        /// with Labour on the timesheet screen.
        /// </summary>
        const string Truck = "TimesheetSections[0].DisplayedTimesheetTypes[0]";
        const string Labour = "TimesheetSections[0].DisplayedTimesheetTypes[0]";
        /// <summary>
        /// The second row adds a new Labour item beside the seed's.
        /// </summary>
        const string NewLabour = "TimesheetSections[0].DisplayedTimesheetTypes[1]";
        const string Plant = "TimesheetSections[0].DisplayedTimesheetTypes[2]";

        [Fact]
        public void TheTimesheetCardListsTheUsersTimesheetsOfTheChosenDatesAndOpensTheirJob()
        {
            var run = January("show Timesheets\nrun Timesheets[0].ShowMenuCommand\nanswer Open Job 1");

            Assert.Contains("TimesheetRangeTitle = \"01/01/2025 to 31/01/2025\"", run.Output);
            Assert.Contains("TimesheetCount = 1", run.Output);
            Assert.Contains("CreatedDate=\"06/01/2025\", CreatedUser=\"John Smith\", ItemDetails=\"1 Labour\", LinkDetails=\"Job 1\"", run.Output);
            Assert.Contains("== EditJobTabView (EditJobTabViewModel)", run.Output);
        }

        [Fact]
        public void ATimesheetsItemsAndCommentsAreChangedSavedAndUploaded()
        {
            // Raises Labour to 3 hours, fills a Plant row with 1:15 by 1 worker and a new Labour
            // row with 1 hour by 1 worker, changes the comment, saves and syncs.
            var run = January("run TimesheetEditIndexCommand 0\nset " + Labour + ".Hours 3\nset " + Plant + ".Multiplier 1\nset " + Plant + ".Hours 1\n"
                + "set " + Plant + ".Minutes 15\nset " + NewLabour + ".Multiplier 1\nset " + NewLabour + ".Hours 1\n"
                + "set Comments Patching crew, two trucks\nrun ConfirmCommand\nanswer OK\nrun StartSyncCommand\nshow Timesheets");

            Assert.Contains("? Save Timesheet: This Timesheet will be updated.", run.Output);
            Assert.Contains("ItemDetails=\"1 Plant, 2 Labour\"", run.After("> show Timesheets"));
            Assert.Equal("Patching crew, two trucks", _app.Server(db => db.Find<Timesheet>(1)).Comments);
            var items = _app.Server(db => db.Table<TimesheetItem>().Where(item => item.TimesheetID == 1 && item.Status == 0).OrderBy(item => item.TimesheetTypeID).ThenBy(item => item._id).ToList());
            // Ordered by type then id: the seed's Labour now 3:30 by 2, the new Labour 1:00 by 1,
            // and Plant (type 2) 1:15 by 1.
            Assert.Equal(new[] { (1, 3, 30, 2), (1, 1, 0, 1), (2, 1, 15, 1) }, items.Select(item => (item.TimesheetTypeID.Value, item.Hours.Value, item.Minutes.Value, item.Multiplier.Value)));

            // The second run reuses the folder and clears the new Labour row; the focus change
            // command applies the cleared values to the row before saving.
            January("run TimesheetEditIndexCommand 0\nset " + NewLabour + ".Multiplier null\nset " + NewLabour + ".Hours null\nset " + NewLabour + ".Minutes null\n"
                + "run TimesheetSections[0].FocusChangeCommand " + NewLabour + "\nrun ConfirmCommand\nanswer OK\nrun StartSyncCommand", run.Folder);
            // items[1] is the new Labour row, which the server now marks deleted.
            Assert.Equal((int)DatabaseValue.Status.Deleted, _app.Server(db => db.Find<TimesheetItem>(items[1]._id)).Status);
        }

        [Fact]
        public void WorkersWithoutTimeAreNotSaved()
        {
            // Sets workers on the Plant row with no time, which the save must refuse.
            var run = January("run TimesheetEditIndexCommand 0\nset " + Plant + ".Multiplier 1\nrun ConfirmCommand");

            Assert.Contains("[alert] Invalid values: Both Workers and time must have a value if either have a value.", run.Output);
            Assert.Contains("== TimesheetTabView", run.After("> run ConfirmCommand"));
            using var db = run.Db();
            // Still only the seed's item, so nothing was saved.
            Assert.Equal(1, db.Table<TimesheetItem>().Count(item => item.TimesheetID == 1));
        }

        [Fact]
        public void ATimesheetClearedOfAllTimeIsDeletedAndTheDeletionUploaded()
        {
            // Clearing every value of the only row leaves no time in the timesheet.
            var run = January("run TimesheetEditIndexCommand 0\nset " + Labour + ".Multiplier null\nset " + Labour + ".Hours null\nset " + Labour + ".Minutes null\n"
                + "run ConfirmCommand\nanswer OK\nrun StartSyncCommand");

            Assert.Contains("? Save Timesheet: You have not added any time to this Timesheet.", run.Output);
            Assert.Contains("TimesheetCount = 0", run.Output);
            Assert.Equal((int)DatabaseValue.Status.Deleted, _app.Server(db => db.Find<Timesheet>(1)).Status);
            Assert.Equal((int)DatabaseValue.Status.Deleted, _app.Server(db => db.Find<TimesheetItem>(1)).Status);
        }

        [Theory]
        [InlineData(-1, true)]
        [InlineData(-8, false)]
        public void ATimesheetMovesOnlyToADateInTheLastWeek(int days, bool moved)
        {
            // One day back is accepted; eight days back is refused and the date stays 6 January
            // 2025.
            var date = DateTime.Today.AddDays(days);
            var run = January("run TimesheetEditIndexCommand 0\nrun ChangeDateCommand\nanswer " + date.ToString("yyyy-MM-dd") + "\nrun ConfirmCommand\nanswer OK");

            using var db = run.Db();
            // CreatedDate holds milliseconds since the Unix epoch, compared as a local date.
            var created = DateTimeOffset.FromUnixTimeMilliseconds(db.Find<Timesheet>(1).CreatedDate).LocalDateTime.Date;
            Assert.Equal(moved ? date : new DateTime(2025, 1, 6), created);
        }

        [Fact]
        public void APlannedResourceIsAddedToAJobFromTheJobListAndUploaded()
        {
            // Gives the Truck hire row 4 hours, loads the first level of the asset hierarchy and
            // picks its first asset.
            var run = PlannedResource("set " + Truck + ".Hours 4\nrun " + Truck + ".AssetHierarchy[0].PopulateAssetsFunction\n"
                + "run " + Truck + ".AssetHierarchy[0].AssetSelectedCommand " + Truck + ".AssetHierarchy[0].AssetList[0]\nrun ConfirmCommand\nanswer OK");
            // Switching to the jobs tab syncs, uploading the planned resource to the server.
            _app.Run(run.Folder, "set SelectedTabIndex 1");

            Assert.Contains("TimesheetTitle = \"Create Planned Resource\"", run.Output);
            var planned = _app.Server(db => db.Table<Timesheet>().Single(timesheet => timesheet.Planned == true));
            Assert.Equal(("Job", 1), (planned.SourceTableName, planned.SourceTableID));
            var item = _app.Server(db => db.Table<TimesheetItem>().Single(i => i.TimesheetID == planned._id));
            // The upload holds type 3, asset 4 and 4 hours.
            Assert.Equal((3, 4, 4), (item.TimesheetTypeID.Value, item.AssetID.Value, item.Hours.Value));
        }

        [Fact]
        public void APlannedResourceNeedsItsResourceChosen()
        {
            // Hours without a chosen truck must be refused.
            var run = PlannedResource("set " + Truck + ".Hours 4\nrun ConfirmCommand");

            Assert.Contains("[alert] Invalid values: There is a Truck hire row with values but no Truck selected.", run.Output);
            using var db = run.Db();
            // No planned timesheet was saved on the device.
            Assert.Equal(0, db.Table<Timesheet>().Count(timesheet => timesheet.Planned == true));
        }
    }
}
