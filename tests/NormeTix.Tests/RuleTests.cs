using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MvvmCross;
using NormeTix.Services;
using SQLite;
using Xunit;

namespace NormeTix.Tests
{
    /// <summary>
    /// The rules, branches and error paths the jobs rest on, grouped by the part of the app they
    /// belong to, each through the app's own code (a running device, or its services resolved from
    /// the IoC of the last run).
    /// </summary>
    [Collection(AppCollection.Name)]
    public class RuleTests
    {
        readonly AppHarness _app;

        public RuleTests(AppHarness app)
        {
            _app = app;
        }

        // ---- A. Account: the server's credential faults, through CredentialFailureService ----

        [Fact]
        public void APasswordChangedElsewhereStopsTheSyncAndAsksForTheNewOne()
        {
            var hash = _app.Server(db => db.ExecuteScalar<string>("select Hash from ServerPassword where SystemUserID = 1"));

            var run = OpenJobsWhile(() => _app.Server(db => db.Execute("update ServerPassword set Hash = 'changed elsewhere' where SystemUserID = 1")),
                () => _app.Server(db => db.Execute("update ServerPassword set Hash = ? where SystemUserID = 1", hash)));

            Assert.Contains("[alert] Update password: Your password has changed, please enter your new password", run.Output);
            Assert.Contains("== ManageMyInformationView", run.Output);
        }

        [Fact]
        public void ARevokedDeviceLicenceStopsTheSync()
        {
            var run = OpenJobsWhile(() => _app.Server(db => db.Execute("update ServerDevice set DeviceID = DeviceID || ' revoked' where SystemUserID = 1")),
                () => _app.Server(db => db.Execute("update ServerDevice set DeviceID = replace(DeviceID, ' revoked', '') where SystemUserID = 1")));

            Assert.Contains("[alert] Device not registered: Your device is no longer registered. Changes you make will not be synchronised", run.Output);
        }

        // ---- B. Sync: the version gate the server's data sets ----

        [Theory]
        [InlineData("MustUpdate", "? Critical Update Available: ")]
        [InlineData("NoSuchVersion", "[alert] Communication Error: ")]
        public void TheSyncRefusesAVersionTheServerNoLongerTakes(string status, string told)
        {
            var version = Mvx.IoCProvider.Resolve<IAppInfoService>().Version;

            var run = OpenJobsWhile(() => _app.Store.Versions[version] = status, () => _app.Store.Versions.Remove(version), "\nanswer");

            Assert.Contains(told, run.Output);
        }

        /// <summary>Opens the jobs list, which syncs, while the server's store is changed; nothing must be downloaded.</summary>
        DeviceRun OpenJobsWhile(Action change, Action restore, string then = "")
        {
            var folder = _app.LoggedIn();
            var before = LastSync(folder);
            DeviceRun run;
            change();
            try
            {
                run = _app.Run(folder, "set SelectedTabIndex 1" + then);
            }
            finally
            {
                restore();
            }
            Assert.Equal(before, LastSync(folder));
            return run;
        }

        static long LastSync(string folder)
        {
            using (var db = new SQLiteConnection(Path.Combine(folder, "NormeTix.db3")))
                return db.ExecuteScalar<long>("select max(LastSync) from Sync");
        }
    }
}
