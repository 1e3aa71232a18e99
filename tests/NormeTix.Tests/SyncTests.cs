using System.IO;
using Xunit;

namespace NormeTix.Tests
{
    /// <summary>Sync.</summary>
    [Collection(AppCollection.Name)]
    public class SyncTests
    {
        readonly AppHarness _app;

        public SyncTests(AppHarness app) => _app = app;

        /// <summary>
        /// A change on the device after its last sync (jsmith's default contract) and one on the
        /// server after the device's build (the job's description).
        /// </summary>
        string ChangesOnBothSides()
        {
            var folder = _app.LoggedIn();
            using (var db = new SQLite.SQLiteConnection(Path.Combine(folder, "files", "NormeTix.db3")))
                db.Execute("update Setting set Value = '2', Modified = LastSync + 60000 where _id = 4");
            // Made on the server: no longer the last write of a device (an earlier test's upload).
            _app.Server(db => db.Execute("update Job set LiteralDescription = 'Pothole outside no. 14', Modified = ?, ModifiedUserID = 2 where _id = 1", SyncServer.Store.Now)
                + db.Execute("delete from ServerChange where TableName = 'Job' and RowID = 1"));
            return folder;
        }

        void ServerAsSeeded() => _app.Server(db => db.Execute("update Setting set Value = '1' where _id = 4")
            + db.Execute("update Job set LiteralDescription = 'Pothole outside no. 12', ModifiedUserID = null where _id = 1"));

        [Fact]
        public void FullSyncUploadsTheDevicesChangesThenDownloadsTheServers()
        {
            // Only the sync button syncs: opening a list does not.
            var folder = ChangesOnBothSides();
            // Three jobs made offline (completed copies of job 1, for Nina), each linked to the one made before it.
            using (var db = new SQLite.SQLiteConnection(Path.Combine(folder, "files", "NormeTix.db3")))
            {
                db.Execute("update Setting set Value = '0' where Name = 'Sync When Browsing Lists'");
                db.Execute("create temp table Copy as select * from Job where _id = 1");
                for (var id = 1; id <= 3; id++)
                {
                    db.Execute($"update Copy set _id = -{id}, UniqueID = 'c0000000-0000-0000-0000-00000000000{id}', LinkedJobID = nullif(1 - {id}, 0), AssignedUserID = 3, Completed = 1, LastSync = null");
                    db.Execute("insert into Job select * from Copy");
                }
                // An inspection made offline on the first of them: it goes up before the job, so its job's server ID needs a second pass.
                db.Execute("insert into Inspection (_id, InspectionTypeID, ContractID, AssetID, Status, JobID, UniqueID, Modified) values (-1, 1, 1, 1, 0, -1, 'c1000000-0000-0000-0000-000000000001', 1)");
            }
            try
            {
                var run = _app.Run(folder, "set SelectedTabIndex 1\nrun StartSyncCommand");

                Assert.Equal("2", _app.Server(db => db.ExecuteScalar<string>("select Value from Setting where _id = 4")));
                Assert.Equal(2, _app.Server(db => db.ExecuteScalar<int>("select count(*) from Job c join Job p on p._id = c.LinkedJobID where c.UniqueID like 'c0000000-%' and p.UniqueID like 'c0000000-%'")));
                Assert.Equal(1, _app.Server(db => db.ExecuteScalar<int>("select count(*) from Inspection i join Job j on j._id = i.JobID where i.UniqueID = 'c1000000-0000-0000-0000-000000000001' and j.UniqueID = 'c0000000-0000-0000-0000-000000000001'")));
                // Downloaded as mlee's change, not as a change of this device's user.
                using (var db = run.Db())
                {
                    Assert.Equal("Pothole outside no. 14", db.ExecuteScalar<string>("select LiteralDescription from Job where _id = 1"));
                    Assert.Equal(2, db.ExecuteScalar<int>("select ModifiedUserID from Job where _id = 1"));
                    Assert.True(db.ExecuteScalar<bool>("select Modified <= LastSync from Job where _id = 1"));
                }
            }
            finally
            {
                _app.Server(db => db.Execute("delete from Inspection where UniqueID = 'c1000000-0000-0000-0000-000000000001'"));
                ServerAsSeeded();
            }
        }

        [Fact]
        public void AnUpdateTheServerRequiresOffersTheStoreAndStopsTheSync()
        {
            _app.Store.Versions["1.0"] = "MustUpdate";
            try
            {
                var run = _app.Run(ChangesOnBothSides(), "set SelectedTabIndex 1\nanswer Open App Store");

                Assert.Contains("? Critical Update Available: There is a new version", run.Output);
                Assert.Contains("Open web page: https://play.google.com/store/apps/details?id=", run.After("> answer Open App Store"));
                Assert.Equal("1", _app.Server(db => db.ExecuteScalar<string>("select Value from Setting where _id = 4")));
                using (var db = run.Db())
                    Assert.Equal("Pothole outside no. 12", db.ExecuteScalar<string>("select LiteralDescription from Job where _id = 1"));
            }
            finally
            {
                _app.Store.Versions.Remove("1.0");
                ServerAsSeeded();
            }
        }

        /// <summary>A push downloads the alerts alone; the job changed on the server waits for a sync.</summary>
        [Fact]
        public void APushDownloadsTheNotificationTableAlone()
        {
            _app.Server(db => db.Execute("insert into Notification (_id, SystemUserID, JobID, DateCreated, Modified, ModifiedUserID, Status, Action, ActivityType, UniqueID) values (902, 1, 1, ?, ?, 1, 0, 1, 0, ?)",
                SyncServer.Store.Now, SyncServer.Store.Now, System.Guid.NewGuid().ToString()));
            try
            {
                var run = _app.Run(ChangesOnBothSides(), "push Job 1 was updated");

                using var db = run.Db();
                Assert.Equal(1, db.ExecuteScalar<int>("select count(*) from Notification where _id = 902"));
                Assert.Equal("Pothole outside no. 12", db.ExecuteScalar<string>("select LiteralDescription from Job where _id = 1"));
            }
            finally
            {
                _app.Server(db => db.Execute("delete from Notification where _id = 902"));
                ServerAsSeeded();
            }
        }

        /// <summary>A rebuild the server asks for runs at the device's next sync, which then clears the server's flag.</summary>
        [Fact]
        public void ARebuildTheServerAsksForRunsAtTheNextSync()
        {
            var folder = _app.LoggedIn("rebuild-test");
            _app.Server(db => db.Execute("update ServerDevice set ForceRebuild = 1 where DeviceID = 'rebuild-test'"));
            try
            {
                var run = _app.Run(folder, "set SelectedTabIndex 1");

                Assert.Contains("[alert] Rebuild required: Your data needs to be downloaded again. This will start now and may take a few minutes.", run.Output);
                // The rebuild screen goes on after the sync; it clears the flag once the new database is in place.
                bool forced() => _app.Server(db => db.ExecuteScalar<bool>("select ForceRebuild from ServerDevice where DeviceID = 'rebuild-test'"));
                for (var i = 0; i < 150 && forced(); i++)
                    System.Threading.Thread.Sleep(200);
                Assert.False(forced());
            }
            finally
            {
                _app.Server(db => db.Execute("delete from ServerDevice where DeviceID = 'rebuild-test'"));
            }
        }

        /// <summary>A database download cut short cannot be unpacked, and unpacking it fails instead of returning as if the database were in place.</summary>
        [Fact]
        public void UnpackingADatabaseDownloadCutShortFails()
        {
            var folder = _app.NewFolder();
            var zip = Path.Combine(folder, "build.zip");
            using (var archive = System.IO.Compression.ZipFile.Open(zip, System.IO.Compression.ZipArchiveMode.Create))
                using (var writer = new StreamWriter(archive.CreateEntry("build.db3").Open()))
                    writer.Write(new string('x', 10000));
            using (var file = File.OpenWrite(zip))
                file.SetLength(file.Length / 2);

            Assert.ThrowsAny<IOException>(() => new NormeTix.Droid.Services.FileService(null, null).Extract(zip, folder));
        }

        /// <summary>With "Sync When Data Updated" off (and no sync on opening lists), a saved job waits on the device for a sync.</summary>
        [Fact]
        public void ASavedChangeWaitsForTheSyncWhenUploadsOnSaveAreOff()
        {
            var folder = _app.LoggedIn();
            using (var db = new SQLite.SQLiteConnection(Path.Combine(folder, "files", "NormeTix.db3")))
                db.Execute("update Setting set Value = '0' where Name in ('Sync When Data Updated', 'Sync When Browsing Lists')");

            var run = _app.Run(folder, "set SelectedTabIndex 1\nrun JobSelectedObjectCommand JobsList[0]\nset EstimatedQuantity 7\nrun SaveCommand\nrun ConfirmSaveCommand");

            Assert.Contains("[alert] Job Saved: Your job has been successfully saved.", run.Output);
            using (var db = run.Db())
                Assert.Equal(7m, db.ExecuteScalar<decimal>("select Quantity from Job where _id = 1"));
            Assert.NotEqual(7m, _app.Server(db => db.ExecuteScalar<decimal?>("select Quantity from Job where _id = 1")));
        }
    }
}
