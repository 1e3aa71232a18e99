/*
 * Drives the app through start-up, login, the device licence limit, database patching and account
 * settings. Each test takes a device data folder from NewFolder or LoggedIn and runs a script of
 * command lines against it with Run. It then checks the printed view dump, the local database,
 * secure storage or the server store. Tests that change server rows undo them in finally blocks,
 * because the fixture is shared by every class in the collection and later tests expect the seeded
 * rows.
 */
using System.IO;
using SyncServer;
using Xunit;

namespace NormeTix.Tests
{
    /// <summary>Start, login and account, and the device licence rule.</summary>
    [Collection(AppCollection.Name)]
    public class AppStartTests
    {
        /// <summary>
        /// The fixture is shared through the collection, so server rows changed here are still
        /// there for other test classes.
        /// </summary>
        readonly AppHarness _app;

        public AppStartTests(AppHarness app) => _app = app;

        [Fact]
        public void TheLauncherOpensLoginOnAFreshDeviceAndHomeOnceLoggedIn()
        {
            // An empty script only starts the app, and a new folder holds no login, so the first
            // view printed is the login screen.
            Assert.StartsWith("== LoginView (LoginViewModel)", _app.Run(_app.NewFolder(), "").Output);

            // LoggedIn gives a folder where the seeded user has already logged in, so start-up
            // goes straight to Home with that user's full name bound.
            var home = _app.Run(_app.LoggedIn(), "").Output;
            Assert.StartsWith("== HomeView (HomeViewModel)", home);
            Assert.Contains("UserFullName = \"John Smith\"", home);
        }

        [Fact]
        public void LoginBuildsTheDatabaseFromTheServerAndOpensHome()
        {
            // Logging in from an empty folder downloads the user's data from the server. The
            // asserts then check the view that follows the login command, a job row in the new
            // local database, and the stored credentials.
            var run = _app.Run(_app.NewFolder(AppHarness.Device), "set Username jsmith\nset Password field123\nrun LoginCommand");

            Assert.Contains("== DashboardView", run.After("> run LoginCommand"));
            Assert.Contains("CompanyName = \"Riverbend Road Services\"", run.Output);
            using (var db = run.Db())
                Assert.Equal("Pothole outside no. 12", db.ExecuteScalar<string>("select LiteralDescription from Job where _id = 1"));
            // Secure storage must hold the value Store.Hash gives for the typed password, not the
            // typed text.
            Assert.Contains("\"Password\":\"" + Store.Hash("field123") + "\"", run.SecureStorage);
        }

        [Fact]
        public void ALoginTheServerRefusesOrCannotReachShowsTheAppsMessage()
        {
            var folder = _app.NewFolder();
            // The same folder is used for both attempts, because neither one gets as far as saving
            // a login.
            var wrong = _app.Run(folder, "set Username jsmith\nset Password wrong\nrun LoginCommand");
            Assert.Contains("[alert] Something went wrong: That username/password combination doesn't match any in our system", wrong.Output);

            // With NoServer the login cannot reach the server, and the app's own wording is shown
            // as an alert instead of an exception.
            var offline = _app.Run(folder, "set Username jsmith\nset Password field123\nrun LoginCommand", AppHarness.NoServer);
            Assert.Contains("[alert] Something went wrong: We weren't able to contact NormeTix with your version of the application.", offline.Output);
            Assert.Contains("== LoginView", offline.After("> run LoginCommand"));
            // Joining both outputs checks in one assert that neither run reached Home.
            Assert.DoesNotContain("== HomeView", wrong.Output + offline.Output);
        }

        [Fact]
        public void TheDeviceLicenceLimitRefusesAnotherDevice()
        {
            // mlee's one licence is in use on her phone, a data folder where she logged in; another data folder is another device.
            const string Login = "set Username mlee\nset Password field123\nrun LoginCommand";
            // This clears user 2's device rows so the first login below takes the user's only
            // licence. The same delete runs in finally so that other tests find the licence free.
            _app.Server(db => db.Execute("delete from ServerDevice where SystemUserID = 2"));
            try
            {
                Assert.Contains("== HomeView", _app.Run(_app.NewFolder(), Login).Output);
                // A second new folder counts as a second device, and the server refuses it.
                var run = _app.Run(_app.NewFolder(), Login);

                Assert.Contains("[alert] Something went wrong: All of the licenses for this user are in use. Please logout from the other devices.", run.Output);
                Assert.DoesNotContain("== HomeView", run.Output);
                // Exactly one device row remains, so the refused login registered nothing.
                Assert.Equal(1, _app.Server(db => db.Table<ServerDevice>().Count(d => d.SystemUserID == 2)));
            }
            finally
            {
                _app.Server(db => db.Execute("delete from ServerDevice where SystemUserID = 2"));
            }
        }

        [Fact]
        public void AnOldDatabaseIsPatchedBeforeHome()
        {
            var folder = _app.LoggedIn();
            var preferences = Path.Combine(folder, "shared_prefs", "Prefs.json");
            // Lowering the stored DatabaseVersion from 128 to 120 makes this start look like the
            // first one after an update, so the patch steps run before Home is shown.
            File.WriteAllText(preferences, File.ReadAllText(preferences).Replace("\"DatabaseVersion\":128", "\"DatabaseVersion\":120"));
            using (var db = new SQLite.SQLiteConnection(Path.Combine(folder, "files", "NormeTix.db3")))
                db.Execute("alter table Job drop column DueDate");

            var run = _app.Run(folder, "");

            Assert.StartsWith("== HomeView", run.Output);
            // After patching, the stored version is back at 128, and the existing job survives
            // with a DueDate column that is added back empty.
            Assert.Contains("\"DatabaseVersion\":128", File.ReadAllText(preferences));
            using (var db = run.Db())
                Assert.Equal(1, db.ExecuteScalar<int>("select count(*) from Job where DueDate is null and LiteralDescription = 'Pothole outside no. 12'"));

            // A patch that fails (on a table the device cannot change) rebuilds the database, and the user stays logged in.
            folder = _app.LoggedIn();
            preferences = Path.Combine(folder, "shared_prefs", "Prefs.json");
            File.WriteAllText(preferences, File.ReadAllText(preferences).Replace("\"DatabaseVersion\":128", "\"DatabaseVersion\":120"));
            using (var db = new SQLite.SQLiteConnection(Path.Combine(folder, "files", "NormeTix.db3")))
            {
                // Replacing JobComment with a view of the same name makes the patch step on that
                // table fail, which forces a full rebuild of the database.
                db.Execute("drop table JobComment");
                db.Execute("create view JobComment as select 1 as _id");
            }
            // Reaching the menu after the rebuild, with the username still in secure storage,
            // shows that the user was not logged out.
            var rebuilt = _app.Run(folder, "run SettingsCommand");

            Assert.Contains("== MenuView", rebuilt.After("> run SettingsCommand"));
            Assert.Contains("\"Username\":\"jsmith\"", rebuilt.SecureStorage);
        }

        [Fact]
        public void SwitchUserLogsAnotherUserInOnTheDevice()
        {
            // A job given to mlee on the server after jsmith's device last synced.
            _app.Server(db => db.Execute("insert into Job (_id, ContractID, AssetID, InterventionID, AssignedUserID, Modified, UniqueID) values (951, 1, 1, 1, 2, ?, ?)", Store.Now, System.Guid.NewGuid().ToString()));
            try
            {
                var run = _app.Run(_app.LoggedIn(), "run SettingsCommand\nrun SwitchUserCommand\nset Username mlee\nset Password field123\nrun LoginCommand");

                // SwitchUserCommand puts the login screen into switch-user mode. The login that
                // follows must replace the stored username and bind the new user's name.
                Assert.Contains("SwitchUserMode = True", run.After("> run SwitchUserCommand"));
                Assert.Contains("UserFullName = \"Mary Lee\"", run.After("> run LoginCommand"));
                Assert.Contains("\"Username\":\"mlee\"", run.SecureStorage);
                // After the switch, user 2 holds one device row, the one for this folder.
                Assert.Equal(1, _app.Server(db => db.Table<ServerDevice>().Count(d => d.SystemUserID == 2)));
                using (var db = run.Db())
                    Assert.Equal(1, db.ExecuteScalar<int>("select count(*) from Job where _id = 951"));
            }
            finally
            {
                _app.Server(db => db.Execute("delete from Job where _id = 951"));
            }
        }

        [Fact]
        public void LockingTheDeviceUploadsReleasesTheLicenceAndLocksIt()
        {
            // A named device id lets the test find this folder's device row on the server.
            var folder = _app.LoggedIn("lock-test");
            var run = _app.Run(folder, "run SettingsCommand\nrun LockDeviceUserCommand\nanswer OK");

            // The answer confirms the lock prompt, and the view printed after it must be locked.
            Assert.Contains("Locked = True", run.After("> answer OK"));
            // Locking removes the server's device row, which frees the licence.
            Assert.Equal(0, _app.Server(db => db.Table<ServerDevice>().Count(d => d.DeviceID == "lock-test")));
            // A restart from the same folder still opens the login screen in the locked state.
            var again = _app.Run(folder, "");
            Assert.StartsWith("== LoginView", again.Output);
            Assert.Contains("Locked = True", again.Output);
        }

        [Fact]
        public void LogOutWipesTheDeviceOnlyWhenConfirmed()
        {
            var folder = _app.LoggedIn("logout-test");
            // The first logout prompt is declined and the second is confirmed, so the asserts
            // after each answer show the two outcomes.
            var run = _app.Run(folder, "run SettingsCommand\nrun LogoutCommand\nanswer no\nrun LogoutCommand\nanswer YES");

            Assert.Contains("== MenuView", run.After("> answer no"));
            Assert.Contains("== LoginView", run.After("> answer YES"));
            // Only the confirmed logout deletes the local database file and the server's device
            // row.
            Assert.False(File.Exists(Path.Combine(folder, "files", "NormeTix.db3")));
            Assert.Equal(0, _app.Server(db => db.Table<ServerDevice>().Count(d => d.DeviceID == "logout-test")));
        }

        [Fact]
        public void ChangePasswordChecksTheCurrentOneAndTheServersRule()
        {
            try
            {
                // The script makes three saves: one with a wrong current password, one with the
                // right current password but the too-short "abc", and one with a valid new
                // password.
                var run = _app.Run(_app.LoggedIn(), "run SettingsCommand\nrun ItemClickedCommand MenuItems[1]\n"
                    + "set CurrentPassword wrong1\nset NewPassword1 abc\nset NewPassword2 abc\nrun SaveCommand\n"
                    + "set CurrentPassword field123\nrun SaveCommand\n"
                    + "set NewPassword1 field1234\nset NewPassword2 field1234\nrun SaveCommand");

                Assert.Contains("Your have entered your current password incorrectly", run.Output);
                Assert.Contains("The password must have at least 6 characters.", run.Output);
                Assert.Contains("[alert] Password changed: Your password has been changed.", run.Output);
                // The server store and the device's secure storage must both hold the hash of the
                // new password.
                Assert.Equal(Store.Hash("field1234"), _app.Server(db => db.Find<ServerPassword>(1).Hash));
                Assert.Contains(Store.Hash("field1234"), run.SecureStorage);
            }
            finally
            {
                // Puts back the seeded password hash so the other tests can still log in with it.
                _app.Server(db => db.Update(new ServerPassword { SystemUserID = 1, Hash = Store.Hash("field123") }));
            }
        }

        [Fact]
        public void APasswordChangedElsewhereIsAskedForAndKept()
        {
            // The server no longer takes the password this device keeps.
            var folder = _app.LoggedIn();
            var secure = Path.Combine(folder, "shared_prefs", "securestorage.json");
            // Swapping the kept hash for the hash of another password makes the device disagree
            // with the server, as if the password had been changed elsewhere.
            File.WriteAllText(secure, File.ReadAllText(secure).Replace(Store.Hash("field123"), Store.Hash("old-password")));

            // The update prompt is answered first with a wrong password and then with the one the
            // server holds.
            var run = _app.Run(folder, "set SelectedTabIndex 1\nset CurrentPassword wrong1\nrun SaveCommand\nset CurrentPassword field123\nrun SaveCommand");

            Assert.Contains("[alert] Update password: Your password has changed, please enter your new password", run.Output);
            Assert.Contains("Are you sure that's the correct password?", run.Output);
            Assert.Contains("[alert] Password updated: Your password has been updated.", run.Output);
            // The hash of the accepted password replaces the stale one in secure storage.
            Assert.Contains(Store.Hash("field123"), run.SecureStorage);
        }

        [Fact]
        public void AUserWhoMustChangeThePasswordCannotLeaveTheChangeScreen()
        {
            var folder = _app.LoggedIn();
            // Setting ChangePassword on the user's local row makes start-up open the change screen
            // instead of Home.
            using (var db = new SQLite.SQLiteConnection(Path.Combine(folder, "files", "NormeTix.db3")))
                db.Execute("update SystemUser set ChangePassword = 1 where _id = 1");

            // "back" tries to leave the screen. The app alerts and prints the same view again.
            var run = _app.Run(folder, "back");

            Assert.StartsWith("== ManageMyInformationView", run.Output);
            Assert.Contains("[alert] You need to enter a password to continue", run.After("> back"));
            Assert.Contains("== ManageMyInformationView", run.After("> back"));
        }
    }
}
