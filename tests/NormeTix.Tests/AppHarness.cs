using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using MvvmCross;
using MvvmCross.IoC;
using NormeTix.Services;
using SQLite;
using Xunit;

// The app keeps process-wide state (the IoC container, App.UserID, the device's folder): one device at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NormeTix.Tests
{
    [CollectionDefinition(Name)]
    public class AppCollection : ICollectionFixture<AppHarness>
    {
        public const string Name = "App";
    }

    /// <summary>
    /// The tests' world: the server stand-in, started once on 127.0.0.1 with a store of its own,
    /// and devices started on it one after another, each on its own data folder and driven by the
    /// device host's lines. LoggedIn() gives a data folder where jsmith has logged in.
    /// </summary>
    public class AppHarness : IAsyncLifetime
    {
        /// <summary>An address where no server answers.</summary>
        public const string NoServer = "http://127.0.0.1:1/";

        /// <summary>The device where jsmith logged in first; LoggedIn() folders are copies of it.</summary>
        public const string Device = "first-device";

        readonly string _root = Directory.CreateTempSubdirectory("normetix-tests-").FullName;
        WebApplication _server;
        string _loggedIn;

        /// <summary>The server's address, ending with "/".</summary>
        public string Url { get; private set; }

        /// <summary>The server's store.</summary>
        public SyncServer.Store Store => _server.Services.GetRequiredService<SyncServer.Store>();

        /// <summary>Reads or changes the server's store database, one caller at a time as the server does.</summary>
        public T Server<T>(Func<SQLiteConnection, T> query)
        {
            lock (Store.Db)
                return query(Store.Db);
        }

        public async Task InitializeAsync()
        {
            _server = SyncServer.Program.Create(new[] { "--urls", "http://127.0.0.1:0", "--data", Path.Combine(_root, "server"), "--Logging:LogLevel:Default", "Warning" });
            await _server.StartAsync();
            Url = _server.Urls.First().TrimEnd('/') + "/";
            _loggedIn = NewFolder(Device);
            var login = Run(_loggedIn, "set Username jsmith\nset Password field123\nrun LoginCommand");
            if (!login.Output.Contains("== HomeView"))
                throw new InvalidOperationException("jsmith's login failed:\n" + login.Output);
        }

        public async Task DisposeAsync()
        {
            await _server.StopAsync();
            Directory.Delete(_root, true);
        }

        /// <summary>An empty data folder: a device the app has never run on, or the app new on the device with this id.</summary>
        public string NewFolder(string deviceId = null)
        {
            var folder = Directory.CreateDirectory(Path.Combine(_root, Guid.NewGuid().ToString("N"))).FullName;
            if (deviceId != null)
                File.WriteAllText(Path.Combine(folder, "device-id"), deviceId);
            return folder;
        }

        /// <summary>
        /// A data folder of its own where jsmith has logged in, so the app starts at Home. With a
        /// device id, it is another device, registered for jsmith on the server.
        /// </summary>
        public string LoggedIn(string deviceId = null)
        {
            var folder = NewFolder();
            foreach (var file in Directory.GetFiles(_loggedIn, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(folder, Path.GetRelativePath(_loggedIn, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            if (deviceId != null)
            {
                File.WriteAllText(Path.Combine(folder, "device-id"), deviceId);
                var secure = Path.Combine(folder, "shared_prefs", "securestorage.json");
                var values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(secure));
                values["DeviceId"] = deviceId;
                File.WriteAllText(secure, JsonSerializer.Serialize(values));
                Server(db => db.Insert(new SyncServer.ServerDevice { SystemUserID = 1, DeviceID = deviceId }));
            }
            return folder;
        }

        /// <summary>Changes the device's database before the app starts on it.</summary>
        public static void Change(string folder, params string[] statements)
        {
            using (var db = new DeviceRun(folder, "").Db())
                foreach (var statement in statements)
                    db.Execute(statement);
        }

        /// <summary>
        /// Starts the app on the data folder as a new process would, feeds it the script's lines
        /// (then quit), waits for its syncs and uploads to end, ends it as its process would end (so
        /// that none of its work reaches the next run's database) and gives what it printed. The
        /// server is this harness's unless another address is given.
        /// </summary>
        public DeviceRun Run(string folder, string script, string server = null)
        {
            // What a new process starts without.
            AppStart.NavigatedToFirstViewModel = false;
            NormeTix.LocalModels.CurrentDeviceInfo.DeviceId = null;
            NormeTix.Data.Repository.SQLiteConnection.Close().Wait();
            new MvxIoCProvider();
            typeof(App).GetField("_locator", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            AutoMapper.Mapper.Reset();
            Android.Content.Context.Sent.Clear();
            ((System.Collections.IList)typeof(MvvmCross.Platforms.Android.Presenters.MvxAndroidViewPresenter).GetProperty("Activities", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            Plugin.FirebasePushNotification.CrossFirebasePushNotification.Reset();
            NormeTix.LocalModels.FirebasePushNotification.Instance = null;
            DeviceHost.Program.Options(new[] { "--data", folder, "--server", server ?? Url });

            // The app's own console lines go to the device's screen, as on the device host's console.
            var text = new StringWriter();
            var output = TextWriter.Synchronized(text);
            var console = Console.Out;
            Console.SetOut(output);
            Exception failed = null;
            var host = new DeviceHost.Device(new StringReader(script + "\nquit\n"), output, true);
            var device = new Thread(() =>
            {
                try
                {
                    host.Run();
                }
                catch (Exception ex)
                {
                    failed = ex;
                }
            });
            device.Start();
            var finished = device.Join(TimeSpan.FromSeconds(90));
            Console.SetOut(console);
            if (!finished || failed != null)
                throw new Exception("The device did not finish its script:\n" + text, failed);
            var sync = Mvx.IoCProvider.Resolve<IFullSyncService>();
            var upload = typeof(NormeTix.Droid.Services.UploadSyncService).GetField("_syncTask", BindingFlags.NonPublic | BindingFlags.Static);
            for (var i = 0; i < 600 && (sync.IsSyncing() || upload.GetValue(null) is TaskCancel { CancelCompleted: false }); i++)
                Thread.Sleep(50);
            host.End();
            NormeTix.Data.Repository.SQLiteConnection.Close().Wait();
            return new DeviceRun(folder, text.ToString());
        }
    }

    /// <summary>What a device printed, and its data folder.</summary>
    public class DeviceRun
    {
        public DeviceRun(string folder, string output)
        {
            Folder = folder;
            Output = output;
        }

        public string Folder { get; }
        public string Output { get; }

        /// <summary>What was printed after the last time this line was.</summary>
        public string After(string line)
        {
            var at = Output.LastIndexOf("\n" + line + "\n", StringComparison.Ordinal);
            return at < 0 ? "" : Output.Substring(at + 1);
        }

        /// <summary>The app's database on the device (close it after use).</summary>
        public SQLiteConnection Db() => new SQLiteConnection(Path.Combine(Folder, "files", "NormeTix.db3"));

        /// <summary>The device's secure storage file.</summary>
        public string SecureStorage => File.ReadAllText(Path.Combine(Folder, "shared_prefs", "securestorage.json"));

        public override string ToString() => Output;
    }
}
