/*
 * Checks the side menu and its settings and support pages through scripted runs: what the menu
 * shows, saving user preferences and areas of operation, sending diagnostics, clearing caches and
 * opening help. Every script begins with Menu to open the menu, then picks an item by its index in
 * MenuItems. Results are checked in the run's output and in the device database, or on the server
 * for uploads, and the server device row added by the support test is deleted again afterwards.
 */
using System.IO;
using NormeTix.Extras;
using Xunit;

namespace NormeTix.Tests
{
    /// <summary>The side menu, settings and support (AutoPilot and CoPilot are iOS only).</summary>
    [Collection(AppCollection.Name)]
    public class SettingsTests
    {
        /// <summary>
        /// Shared with the other classes in the collection, so server rows this class adds are
        /// removed again.
        /// </summary>
        readonly AppHarness _app;

        public SettingsTests(AppHarness app) => _app = app;

        /// <summary>
        /// Prefix for every script here, opening the side menu before the page commands run.
        /// </summary>
        const string Menu = "run SettingsCommand\n";

        [Fact]
        public void TheMenuShowsTheUserTheLastSyncsAndTheRegion()
        {
            // The last download a day back; a full sync (the Jobs tab's) brings it to today.
            var folder = _app.LoggedIn();
            // Moves every sync a day back so that only a new download can show today's date.
            using (var db = new SQLite.SQLiteConnection(Path.Combine(folder, "files", "NormeTix.db3")))
                db.Execute($"update Sync set LastSync = LastSync - {TimeUtility.MillisecondsPerDay}");
            // Switching to the jobs tab syncs, bringing the last download to today.
            _app.Run(folder, "set SelectedTabIndex 1");

            var run = _app.Run(folder, Menu + "show MenuItems\nrun RegionTappedCommand");

            var menu = run.After("> run SettingsCommand");
            Assert.Contains("UserName = \"John Smith\"", menu);
            Assert.Contains("CompanyName = \"Riverbend Road Services\"", menu);
            Assert.Contains("LastUpload = \"Last upload: ", menu);
            // Formatted with the test machine's current date, so the sync above must have happened
            // on the same day the assertion runs.
            Assert.Contains($"LastDownload = \"Last download: {System.DateTime.Now:dd/MM/yyyy} ", menu);
            Assert.Contains("[5] Title=\"Online Help\"", menu);
            // No menu item titled AutoPilot is shown on this platform.
            Assert.DoesNotContain("AutoPilot\"", menu);
            Assert.Contains("[alert] NormeTix: You are currently logged into the Australian region", run.Output);
        }

        [Fact]
        public void UserPreferencesAreSaved()
        {
            // Opens the first menu item, toggles sync-when-data-updated, picks a shift start of
            // 07:30 and saves.
            var run = _app.Run(_app.LoggedIn(), Menu + "run ItemClickedCommand MenuItems[0]\nrun SyncWhenDataUpdatedCommand\nrun PickShiftStartCommand\nanswer 07:30\nrun SaveCommand");

            Assert.Contains("== MenuView", run.After("> run SaveCommand"));
            using var db = run.Db();
            // After the toggle the setting is stored as "0".
            Assert.Equal("0", db.ExecuteScalar<string>("select Value from Setting where Name = 'Sync When Data Updated'"));
            Assert.Equal("07:30", db.ExecuteScalar<string>("select Value from Setting where Name = 'ShiftStart' and SystemUserID = 1"));
        }

        [Fact]
        public void AreasOfOperationKeepTheContractsLeftOut()
        {
            // Opens the third menu item and toggles the second contract off before saving.
            var run = _app.Run(_app.LoggedIn(), Menu + "run ItemClickedCommand MenuItems[2]\nrun Contracts[1].ToggleValueCommand\nrun SaveCommand");

            Assert.Contains("== MenuView", run.After("> run SaveCommand"));
            using var db = run.Db();
            // The left-out contract is kept as a SettingList row for RecordID 2 with the value
            // "0".
            Assert.Equal("0", db.ExecuteScalar<string>("select l.Value from SettingList l join Setting s on s._id = l.SettingID where s.Name = 'Preferred Contracts' and l.RecordID = 2"));
        }

        [Fact]
        public void SupportSendsTheDiagnosticsToTheServerUnlessCancelled()
        {
            try
            {
                // The first send has no reason or phone, so it shows a message that is cancelled;
                // the second send has both.
                var run = _app.Run(_app.LoggedIn("support-test"), Menu + "run ItemClickedCommand MenuItems[4]\nrun SendCommand\nanswer Cancel\n"
                    + "set Phone 0400 111 222\nrun ReasonSelectedCommand Other\nrun SendCommand");

                // The first send's complaint is found anywhere in the output, while the success
                // alert must come after a send command.
                Assert.Contains("You haven't filled in a reason for sending diagnostic information or your phone number.", run.Output);
                Assert.Contains("[alert] Your information has been sent", run.After("> run SendCommand"));
                var sent = _app.Server(db => db.Query<SyncServer.ServerRecord>("select * from ServerRecord where Operation = 'UploadWithInfo' and DeviceID = 'support-test'"));
                // Exactly one upload reached the server, so the cancelled send uploaded nothing.
                Assert.Single(sent);
                Assert.Contains("Phone: 0400 111 222 | Reason: Other", sent[0].Body);
            }
            finally
            {
                // Removes the server device row for this test's id even when an assertion fails.
                _app.Server(db => db.Execute("delete from ServerDevice where DeviceID = 'support-test'"));
            }
        }

        [Fact]
        public void SupportClearsTheMapCacheAndThePhotosButTheProfilePicture()
        {
            var folder = _app.LoggedIn();
            // Photo 5 belongs to a job and photo 6 to the user row; their files are named by id
            // and extension.
            using (var db = new SQLite.SQLiteConnection(Path.Combine(folder, "files", "NormeTix.db3")))
                db.Execute("insert into Photo (_id, SourceTableName, SourceTableID, FileExtension, Status) values (5, 'Job', 1, '.jpg', 0), (6, 'SystemUser', 1, '.jpg', 0)");
            var photos = Directory.CreateDirectory(Path.Combine(folder, "files", "Photos")).FullName;
            File.WriteAllText(Path.Combine(photos, "5.jpg"), "job photo");
            File.WriteAllText(Path.Combine(photos, "6.jpg"), "profile picture");
            var mapCache = Path.Combine(folder, "files", "ZoomTables.data");
            File.WriteAllText(mapCache, "map tiles");

            // Each clear is confirmed with OK before it runs.
            var run = _app.Run(folder, Menu + "run ItemClickedCommand MenuItems[4]\nrun ClearGoogleMapsCacheCommand\nanswer OK\nrun ClearLocalPhotosCommand\nanswer OK");

            Assert.Contains("[alert] Google Maps cache has been cleared.", run.Output);
            Assert.False(File.Exists(mapCache));
            Assert.Contains("[alert] Photos have been cleared.", run.Output);
            Assert.False(File.Exists(Path.Combine(photos, "5.jpg")));
            // The user's own photo file survives the clear while the job photo is deleted.
            Assert.True(File.Exists(Path.Combine(photos, "6.jpg")));
        }

        [Fact]
        public void OnlineHelpOpensTheHelpPages()
        {
            // Selects the sixth menu item, the help entry.
            var run = _app.Run(_app.LoggedIn(), Menu + "run ItemClickedCommand MenuItems[5]");

            var help = run.After("> run ItemClickedCommand MenuItems[5]");
            Assert.Contains("== BrowserView (BrowserViewModel)", help);
            Assert.Contains("URL = \"https://support.helpdesk.example\"", help);
        }
    }
}
