// Stands in for the Android platform: Android.Content (contexts, intents, preferences, package and resource access).
// The app's own folder (its files, shared_prefs and external folders) is the user's local data folder, which
// the device host sets to the device's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";
        public const string TelephonyService = "phone";

        static readonly Dictionary<string, Java.Lang.Object> _services = new Dictionary<string, Java.Lang.Object>();

        public virtual string PackageName => "com.normetix.droid";
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public PackageManager PackageManager { get; } = new PackageManager();
        public Resources Resources { get; } = new Resources();
        public Resources.Theme Theme { get; } = new Resources.Theme();

        public Java.IO.File FilesDir => Folder("files");

        public Java.IO.File GetExternalFilesDir(string type) => Folder(Path.Combine("external", type ?? ""));

        Java.IO.File Folder(string name)
        {
            var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            lock (_services)
            {
                if (!_services.TryGetValue(name, out var service))
                {
                    // One instance per name serves every context, so the LayoutInflater made for
                    // the first caller is shared; on Android an activity hands out its own
                    // inflater.
                    service = name switch
                    {
                        ConnectivityService => new Android.Net.ConnectivityManager(),
                        InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
                        LayoutInflaterService => new Android.Views.LayoutInflater(this),
                        NotificationService => new Android.App.NotificationManager(),
                        TelephonyService => new Android.Telephony.TelephonyManager(),
                        _ => null
                    };
                    _services[name] = service;
                }
                return service;
            }
        }

        /// <summary>
        /// The mode is ignored and values go to a JSON file, where Android keeps an XML file.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(Path.Combine(Folder("shared_prefs").AbsolutePath, name + ".json"));

        /// <summary>
        /// Any id gives a drawable; Android throws Resources.NotFoundException for an id with no
        /// resource.
        /// </summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.Drawable { ResourceId = id };

        /// <summary>The activities and broadcasts the app asked for, in order, for the device stand-in to act on.</summary>
        public static List<Intent> Sent { get; } = new List<Intent>();

        /// <summary>
        /// Nothing starts: both calls only add the intent to Sent, while Android launches the
        /// activity or delivers the broadcast.
        /// </summary>
        public void StartActivity(Intent intent) => Sent.Add(intent);
        public void SendBroadcast(Intent intent) => Sent.Add(intent);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper(Context baseContext) { BaseContext = baseContext; }

        public Context BaseContext { get; }
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() : base(Android.App.Application.Context) { }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { ActivityType = type; }

        public string Action { get; }

        /// <summary>The activity class the intent starts, for the device stand-in to make.</summary>
        public Type ActivityType { get; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        GrantWriteUriPermission = 2,
        LaunchAdjacent = 4096,
        SingleTop = 536870912,
        ClearTop = 67108864
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }

        public int Which { get; }
    }

    public enum FileCreationMode { Private = 0, Append = 32768 }

    public interface ISharedPreferences
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        void Apply();
    }

    /// <summary>Preferences kept in a JSON file; an editor's changes land on Apply.</summary>
    class SharedPreferences : ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> _open = new Dictionary<string, SharedPreferences>();
        readonly string _path;
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        SharedPreferences(string path)
        {
            _path = path;
            if (!File.Exists(path))
                return;
            foreach (var item in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)))
            {
                _values[item.Key] = item.Value.ValueKind switch
                {
                    JsonValueKind.True => true,
                    JsonValueKind.False => false,
                    JsonValueKind.Number => item.Value.GetInt32(),
                    _ => item.Value.GetString()
                };
            }
        }

        public static SharedPreferences Open(string path)
        {
            lock (_open)
            {
                if (!_open.TryGetValue(path, out var preferences))
                    _open[path] = preferences = new SharedPreferences(path);
                return preferences;
            }
        }

        public IDictionary<string, object> All
        {
            get { lock (_values) return new Dictionary<string, object>(_values); }
        }

        public bool Contains(string key)
        {
            lock (_values) return _values.ContainsKey(key);
        }

        T Get<T>(string key, T defValue)
        {
            lock (_values) return _values.TryGetValue(key, out var value) ? (T)value : defValue;
        }

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public string GetString(string key, string defValue) => Get(key, defValue);

        public ISharedPreferencesEditor Edit() => new Editor(this);

        class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences _preferences;
            readonly List<Action<Dictionary<string, object>>> _changes = new List<Action<Dictionary<string, object>>>();

            public Editor(SharedPreferences preferences) { _preferences = preferences; }

            ISharedPreferencesEditor Change(Action<Dictionary<string, object>> change)
            {
                _changes.Add(change);
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Change(v => v[key] = value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Change(v => v[key] = value);
            public ISharedPreferencesEditor PutString(string key, string value) => Change(v => v[key] = value);
            public ISharedPreferencesEditor Remove(string key) => Change(v => v.Remove(key));
            public ISharedPreferencesEditor Clear() => Change(v => v.Clear());

            public void Apply()
            {
                var values = _preferences._values;
                lock (values)
                {
                    // Changes run in the order they were made, so a Clear after a Put erases it;
                    // Android always clears first, whatever the order.
                    _changes.ForEach(change => change(values));
                    // Writes the file before returning, under the lock; Android's apply changes
                    // memory at once and writes the file in the background.
                    File.WriteAllText(_preferences._path, JsonSerializer.Serialize(values));
                }
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, Sensor = 4, Locked = 14 }

    public enum LaunchMode { Multiple = 0, SingleTop = 1 }

    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum PackageInfoFlags { MatchDefaultOnly = 65536 }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; } = "1.0";
        public int VersionCode { get; set; } = 1;
    }

    public class ResolveInfo : Java.Lang.Object { }

    /// <summary>No other apps are installed on this device; its camera is present.</summary>
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Any package name gives version 1.0, code 1; Android throws NameNotFoundException for a
        /// package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo();

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) => new List<ResolveInfo>();

        /// <summary>
        /// Every feature name gives true, not only the camera's.
        /// </summary>
        public bool HasSystemFeature(string name) => true;
    }
}

namespace Android.Content.Res
{
    /// <summary>Resource values are not read: dimensions are 0 and names are not looked up.</summary>
    public class Resources : Java.Lang.Object
    {
        public float GetDimension(int id) => 0;

        public int GetIdentifier(string name, string defType, string defPackage) => 0;

        public class Theme : Java.Lang.Object
        {
            public TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => new TypedArray();
        }
    }

    public class TypedArray : Java.Lang.Object
    {
        /// <summary>
        /// Always gives defValue, as if no attribute were set.
        /// </summary>
        public int GetInt(int index, int defValue) => defValue;
    }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors)
        {
            States = states;
            Colors = colors;
        }

        public int[][] States { get; }
        public int[] Colors { get; }

        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(new[] { new int[0] }, new[] { color.ToArgb() });
    }
}
