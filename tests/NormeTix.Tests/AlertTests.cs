/*
 * Drives the app through scripted runs against the shared sync server to check alerts. It covers
 * an unread alert that arrives from the server and is then read, opening an alert from its list,
 * registration of the push token and saving notification preferences. Each test sets up or
 * inspects server rows through _app.Server and device rows through the device database a run
 * leaves behind. Tests that insert server rows delete them again in finally, because xUnit gives
 * the whole collection one AppHarness and therefore one server.
 */
using System;
using System.IO;
using SyncServer;
using Xunit;

namespace NormeTix.Tests
{
    /// <summary>Notifications and alerts.</summary>
    [Collection(AppCollection.Name)]
    public class AlertTests
    {
        readonly AppHarness _app;

        public AlertTests(AppHarness app) => _app = app;

        [Fact]
        public void AnAlertFromTheServerIsListedAndReadAllReachesTheServer()
        {
            // 901 is jsmith's, 903 mlee's.
            _app.Server(db => db.Execute("insert into Notification (_id, SystemUserID, JobID, DateCreated, Modified, ModifiedUserID, Status, Action, ActivityType, UniqueID) values (901, 1, 1, ?, ?, 1, 0, 1, 0, ?), (903, 2, 1, ?, ?, 1, 0, 1, 0, ?)",
                Store.Now, Store.Now, Guid.NewGuid().ToString(), Store.Now, Store.Now, Guid.NewGuid().ToString()));
            // The try covers every step, so 901, 903 and the alerts-test device are removed from
            // the server even when a run or an assert fails.
            try
            {
                // Logged in on a new start (no one is logged in before it), the unread count holds at the Alerts tab's sync.
                App.UserID = 0;
                // Its output is checked below for a count of 1 and never 0, so the count must
                // already include 901 at login.
                var login = _app.Run(_app.NewFolder(AppHarness.Device), "set Username jsmith\nset Password field123\nrun LoginCommand\nset SelectedTabIndex 4\nset SelectedTabIndex 0");
                // Opening the Alerts tab syncs the list.
                var folder = _app.LoggedIn("alerts-test");
                _app.Run(folder, "set SelectedTabIndex 4");

                // answer Yes confirms Read All's prompt; the output after it must show the count
                // back at 0.
                var run = _app.Run(folder, "set SelectedTabIndex 4\nshow AlertList\nrun ReadAllCommand\nanswer Yes");
                // The next start's sync, the Alerts tab's, uploads the read (this start's was under way).
                _app.Run(folder, "set SelectedTabIndex 4");
                // Switched to mlee (her one licence freed), the device keeps her alerts alone, her older one among them;
                // switched back to jsmith (his other licences freed but the first device's), his read one comes back.
                _app.Server(db => db.Execute("delete from ServerDevice where SystemUserID = 2 or SystemUserID = 1 and DeviceID not in ('alerts-test', ?)", AppHarness.Device));
                // The delete just above relies on and binding tighter than or: it removes every
                // device of mlee's, and every device of jsmith's except this one and the harness
                // device.
                var switched = _app.Run(folder, "run SettingsCommand\nrun SwitchUserCommand\nset Username mlee\nset Password field123\nrun LoginCommand"
                    + "\nrun SettingsCommand\nrun SwitchUserCommand\nset Username jsmith\nset Password field123\nrun LoginCommand");

                Assert.Contains("UnreadNotifications = 1", login.Output);
                // Ruling out 0 shows the count was right from login onward, not only after a later
                // sync raised it.
                Assert.DoesNotContain("UnreadNotifications = 0", login.Output);
                Assert.Contains("UnreadNotifications = 1", run.Output);
                Assert.Contains("] ID=901, Title=\"An unknown user has created Job 1\"", run.After("> show AlertList"));
                Assert.Contains("UnreadNotifications = 0", run.After("> answer Yes"));
                // A DateRead on the server's 901 shows that the read made in the earlier run was
                // uploaded.
                Assert.NotNull(_app.Server(db => db.ExecuteScalar<long?>("select DateRead from Notification where _id = 901")));
                // 903 belongs to mlee, so jsmith's list must never show it.
                Assert.DoesNotContain("ID=903", run.Output);
                // The text before the second "set Username jsmith" is mlee's session, where her
                // one unread alert, 903, gives a count of 1.
                Assert.Contains("UnreadNotifications = 1", switched.Output.Split("> set Username jsmith")[0]);
                // After switching back to jsmith, the device keeps only 901, so mlee's 903 has
                // gone.
                using (var db = switched.Db())
                    Assert.Equal("901", db.ExecuteScalar<string>("select group_concat(_id) from Notification"));
            }
            finally
            {
                _app.Server(db => db.Execute("delete from Notification where _id in (901, 903)"));
                _app.Server(db => db.Execute("delete from ServerDevice where DeviceID = 'alerts-test'"));
            }
        }

        [Fact]
        public void OpeningAnAlertOpensItsJobAndReadsTheAlert()
        {
            var folder = _app.LoggedIn();
            using (var db = new SQLite.SQLiteConnection(Path.Combine(folder, "files", "NormeTix.db3")))
            {
                // 907 exists only on the device at first; finally still deletes it on the server,
                // where a sync during the run may have put it.
                db.Execute("insert into Notification (_id, SystemUserID, JobID, DateCreated, Modified, ModifiedUserID, Status, Action, UniqueID) values (907, 1, 1, ?, 0, 1, 0, 1, ?)",
                    Store.Now, Guid.NewGuid().ToString());
                // The list as it is on the device: no sync on opening it.
                db.Execute("update Setting set Value = '0' where Name = 'Sync When Browsing Lists'");
            }

            try
            {
                var run = _app.Run(folder, "set SelectedTabIndex 4\nrun OpenAlertCommand AlertList[0]\nrun CloseCommand");

                // The job's tab view must follow the open command, showing that the alert led to
                // its job.
                Assert.Contains("== EditJobTabView", run.After("> run OpenAlertCommand AlertList[0]"));
                using (var db = run.Db())
                    Assert.NotNull(db.ExecuteScalar<long?>("select DateRead from Notification where _id = 907"));
            }
            finally
            {
                _app.Server(db => db.Execute("delete from Notification where _id = 907"));
            }
        }

        [Fact]
        public void HomeRegistersTheDevicesPushToken()
        {
            try
            {
                // The empty script only starts the app on the push-test device, so the token must
                // be registered at start.
                _app.Run(_app.LoggedIn("push-test"), "");

                Assert.Equal("normetix-device-token", _app.Server(db => db.ExecuteScalar<string>("select GcmID from ServerDevice where DeviceID = 'push-test'")));
            }
            finally
            {
                _app.Server(db => db.Execute("delete from ServerDevice where DeviceID = 'push-test'"));
            }
        }

        [Fact]
        public void NotificationPreferencesAreSaved()
        {
            // The script opens the fourth menu item's job settings, toggles the first entry and
            // saves.
            var run = _app.Run(_app.LoggedIn(), "run SettingsCommand\nrun ItemClickedCommand MenuItems[3]\nshow JobSettings\nrun JobSettings[0].ToggleValueCommand\nrun SaveCommand");

            // This ties index 0, the entry the script toggled, to
            // Notification_NewJobAssignedToUser.
            Assert.Contains("[0] SortOrder=0, Id=\"Notification_NewJobAssignedToUser\"", run.Output);
            Assert.Contains("== MenuView", run.After("> run SaveCommand"));
            using var db = run.Db();
            // The toggled setting is stored as "-1" for user 1, while the next setting keeps "0",
            // so the save changed only the toggled entry.
            Assert.Equal("-1", db.ExecuteScalar<string>("select Value from Setting where Name = 'Notification_NewJobAssignedToUser' and SystemUserID = 1"));
            Assert.Equal("0", db.ExecuteScalar<string>("select Value from Setting where Name = 'Notification_ExistingJobAssignedToUser' and SystemUserID = 1"));
        }
    }
}
