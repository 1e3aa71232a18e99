/*
 * Checks Home's tabs and the dashboard cards. It covers which tabs the user's permissions allow,
 * the job-type and inspection counts that open filtered lists, the timesheet card, changing role,
 * and setting a profile picture. Most tests first seed rows into the device database with
 * AppHarness.Change. They then read the printed view state, or the database the run left behind.
 */
using System.IO;
using NormeTix.Extras;
using SkiaSharp;
using Xunit;

namespace NormeTix.Tests
{
    /// <summary>Home and the dashboard.</summary>
    [Collection(AppCollection.Name)]
    public class DashboardTests
    {
        /// <summary>
        /// The fixture is shared through the collection, so these tests run on the same harness as
        /// the other classes.
        /// </summary>
        readonly AppHarness _app;

        public DashboardTests(AppHarness app) => _app = app;

        [Fact]
        public void HomeHasATabForEachListTheUserMayView()
        {
            // Each tab index is selected in turn, and the view printed after each selection is
            // checked.
            var run = _app.Run(_app.LoggedIn(), "set SelectedTabIndex 1\nset SelectedTabIndex 2\nset SelectedTabIndex 3\nset SelectedTabIndex 4");
            Assert.Contains("== JobView", run.After("> set SelectedTabIndex 1"));
            Assert.Contains("== InspectionView", run.After("> set SelectedTabIndex 2"));
            Assert.Contains("== AssetView", run.After("> set SelectedTabIndex 3"));
            Assert.Contains("== AlertView", run.After("> set SelectedTabIndex 4"));

            // Without "Device - View" on jobs and capital works, the Jobs tab goes.
            var folder = _app.LoggedIn();
            // Denying ACL actions 1 and 32 removes the Jobs tab, so index 1 now lands on the
            // inspection list.
            AppHarness.Change(folder, "update ACLItemActionPermission set Allowed = 0 where ACLItemActionID in (1, 32)");
            Assert.Contains("== InspectionView", _app.Run(folder, "set SelectedTabIndex 1").After("> set SelectedTabIndex 1"));
        }

        [Fact]
        public void AJobTypesAssignedCountOpensThoseJobs()
        {
            // Row 0 is job type 1 with one assigned job, and its command must open a job list that
            // holds that one job.
            var run = _app.Run(_app.LoggedIn(), "show JobTypeCounts\nrun AssignedCommandForJobType JobTypeCounts[0]");

            Assert.Contains("[0] JobTypeID=1, ActivityType=Routine, IconColour=\"#2E7D32\", SortOrder=0, AssignedCount=\"1\"", run.Output);
            var jobs = run.After("> run AssignedCommandForJobType JobTypeCounts[0]");
            Assert.Contains("== JobView", jobs);
            Assert.Contains("JobCount = 1", jobs);
        }

        [Fact]
        public void TheInspectionCountsOpenTheInspectionList()
        {
            // One inspection planned for now, another already done, a third planned for tomorrow; each has the Planned status a scheduled one carries.
            var folder = _app.LoggedIn();
            // Times are Unix milliseconds, like the planned date columns, so tomorrow is now plus
            // TimeUtility.MillisecondsPerDay.
            var now = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // Inspection 962 gets a Completed status dated after its Planned one, while 961 keeps
            // only Planned, and 966 is planned for tomorrow. The 00:00 to 23:59:59 shift covers
            // the whole day, so "now" always falls inside today's shift.
            AppHarness.Change(folder, "insert into InspectionGroup (_id, InspectionTypeID, ContractID, Status) values (960, 1, 1, 0)",
                $"insert into Inspection (_id, InspectionGroupID, InspectionTypeID, ContractID, AssetID, Status, Name, PlannedDateFrom, PlannedDateTo, AssignedUserID) values (961, 960, 1, 1, 1, 0, 'Kerb check', {now}, {now}, 1), (962, 960, 1, 1, 1, 0, 'Sign check', {now}, {now}, 1), (966, 960, 1, 1, 1, 0, 'Drain check', {now + TimeUtility.MillisecondsPerDay}, {now + TimeUtility.MillisecondsPerDay}, 1)",
                $"insert into InspectionStatus (_id, InspectionID, InspectionStatus, StatusDate, Status) values (963, 962, {(int)DatabaseValue.InspectionStatus.Completed}, {now}, 0), " +
                    $"(964, 961, {(int)DatabaseValue.InspectionStatus.Planned}, {now - 1}, 0), (965, 962, {(int)DatabaseValue.InspectionStatus.Planned}, {now - 1}, 0), (967, 966, {(int)DatabaseValue.InspectionStatus.Planned}, {now - 1}, 0)",
                "insert into Setting (_id, SystemUserID, CompanyID, Name, Value, Status) values (60, 1, 1, 'ShiftStart', '00:00', 0), (61, 1, 1, 'ShiftEnd', '23:59:59', 0)");

            // The shift range (today's shift, not tomorrow's) lists the scheduled one; a custom range whose date prompt is
            // cancelled leaves the card's range as it was. Then back on the dashboard, a form's count opens that form's list.
            var run = _app.Run(folder, "run InspectionRangeCommand RangeValues[1]\nrun InspectionRangeCommand RangeValues[5]\nanswer\nrun InspectionScheduledCommand\nshow InspectionsList\nset SelectedTabIndex 0\nrun InspectionTypeForms[0].FormAssignedCommand false");

            // The cancelled date prompt must leave the range title unchanged.
            Assert.DoesNotContain("InspectionRangeTitle = \"CUSTOM\"", run.Output);
            // Worked through: 961 is scheduled, 962 is completed and 966 is outside today's shift,
            // which gives one scheduled and one completed.
            Assert.Contains("InspectionScheduledCount = \"1\"", run.Output);
            Assert.Contains("InspectionCompletedCount = \"1\"", run.Output);
            var list = run.After("> run InspectionScheduledCommand");
            Assert.Contains("== InspectionView", list);
            Assert.Contains("InspectionCount = 1", list);
            Assert.Contains("[0] Inspection - 961 - Kerb check", run.After("> show InspectionsList"));
            // The first form's command, run with false, must open a list headed with that form's
            // module name.
            Assert.Contains("HeaderText = \"Drainage module\"", run.After("> run InspectionTypeForms[0].FormAssignedCommand false"));
        }

        [Fact]
        public void TheTimesheetCardOpensAllTimesheets()
        {
            // The card's command must open the full timesheet list.
            var run = _app.Run(_app.LoggedIn(), "run TimesheetViewAllCommand");

            Assert.Contains("== TimesheetListActivityView", run.After("> run TimesheetViewAllCommand"));
        }

        [Fact]
        public void ChangingRoleKeepsTheRoleAndOnlyItsAndTheUsersAlerts()
        {
            var folder = _app.LoggedIn();
            // Seeds role user 10, a setting that allows assumed roles with a list row enabling
            // record 10, and one notification each for users 3 and 1.
            AppHarness.Change(folder,
                "insert into SystemUser (_id, CompanyID, Name, Firstname, Lastname, Role, Status) values (10, 1, 'northcrew', 'North', 'Crew', 1, 0)",
                "insert into Setting (_id, CompanyID, Name, Value, Status) values (50, 1, 'Allow Assumed Roles', '', 0)",
                "insert into SettingList (_id, SettingID, RecordID, Value, Status) values (50, 50, 10, 'true', 0)",
                "insert into Notification (_id, SystemUserID, Status) values (8, 3, 0)",
                "insert into Notification (_id, SystemUserID, Status) values (9, 1, 0)");

            var run = _app.Run(folder, "run ChangeRoleCommand\nanswer North Crew");

            Assert.Contains("CurrentRoleName = \"North Crew\"", run.After("> answer North Crew"));
            using var db = run.Db();
            // The chosen role's id is stored as a setting named RoleID.
            Assert.Equal("10", db.ExecuteScalar<string>("select Value from Setting where Name = 'RoleID'"));
            // group_concat reads as the integer 9 only when notification 9 is the only row left.
            // With note 8 still present it would give "8,9".
            Assert.Equal(9, db.ExecuteScalar<int>("select group_concat(_id) from Notification"));
        }

        [Fact]
        public void AProfilePictureFromTheGalleryIsKept()
        {
            var picture = Path.Combine(_app.NewFolder(), "me.jpg");
            // A small valid JPEG is written to a fresh folder so the picture prompt has a real
            // file to return.
            using (var bitmap = new SKBitmap(8, 8))
                File.WriteAllBytes(picture, bitmap.Encode(SKEncodedImageFormat.Jpeg, 80).ToArray());

            // The answers pick option 2 from the picture prompt, give the file's path, and leave
            // the last prompt empty.
            var run = _app.Run(_app.LoggedIn(), $"run UserProfilePictureChangeCommand\nanswer 2\nanswer {picture}\nanswer");

            // The picture is saved as photo -1, named after its id, under Photos.
            Assert.Contains("UserProfilePictureFilename = \"-1.jpg\"", run.Output);
            Assert.True(File.Exists(Path.Combine(run.Folder, "files", "Photos", "-1.jpg")));
            using var db = run.Db();
            // The photo row must link the new picture to SystemUser 1.
            Assert.Equal(1, db.ExecuteScalar<int>("select count(*) from Photo where _id = -1 and SourceTableName = 'SystemUser' and SourceTableID = 1"));
        }
    }
}
