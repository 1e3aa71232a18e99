// Stands in for the Android platform: activities, the application and Android.OS, with no device behind them.
// Lifecycle methods are virtual and only run when the device stand-in calls them through Instrumentation.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Activity : ContextThemeWrapper
    {
        View _content;

        public Intent Intent { get; set; } = new Intent();
        public Window Window { get; } = new Window();
        public MenuInflater MenuInflater { get; } = new MenuInflater();
        /// <summary>
        /// Always null here; on Android it is the view that has focus, or null when none has.
        /// </summary>
        public View CurrentFocus => null;
        public bool IsDestroyed { get; private set; }
        public bool IsFinishing { get; private set; }
        public ScreenOrientation RequestedOrientation { get; set; }
        public string Title { get; set; }

        protected internal virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }

        protected internal virtual void OnDestroy()
        {
            IsDestroyed = true;
        }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public void SetContentView(int layoutResID)
        {
            // Android inflates the layout's views here; this stub only makes an empty FrameLayout
            // and gives it the layout resource id as its Id.
            _content = new FrameLayout(this) { Id = layoutResID };
        }

        View Content => _content ??= new FrameLayout(this);

        /// <summary>Android.Resource.Id.Content gives the content view itself.</summary>
        public View FindViewById(int id) => id == Android.Resource.Id.Content ? Content : Content.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => Content.FindViewById<T>(id);

        /// <summary>At once on the main thread; from another thread, on the main thread's next turn, as on Android.</summary>
        public void RunOnUiThread(Action action)
        {
            if (System.Threading.SynchronizationContext.Current == Application.SynchronizationContext)
                action();
            else
                Android.Views.MainThread.Post(action);
        }

        /// <summary>
        /// Calls OnCreateOptionsMenu at once with a new empty Menu; Android only marks the menu and
        /// rebuilds it when it is next shown.
        /// </summary>
        public void InvalidateOptionsMenu() => OnCreateOptionsMenu(new Menu());

        /// <summary>
        /// Only sets IsFinishing; Android also closes the activity and runs its pause, stop and
        /// destroy callbacks.
        /// </summary>
        public virtual void Finish()
        {
            IsFinishing = true;
        }
    }

    /// <summary>A dialog holds what it is given; its buttons, by their text, are there for the device stand-in to press.</summary>
    public class AlertDialog : Java.Lang.Object
    {
        public string Title { get; private set; }
        public string Message { get; private set; }
        public bool IsShowing { get; private set; }
        public Dictionary<string, EventHandler<DialogClickEventArgs>> Buttons { get; } = new Dictionary<string, EventHandler<DialogClickEventArgs>>();

        public void SetTitle(string title) => Title = title;
        public void SetMessage(string message) => Message = message;
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => Buttons[text] = handler;
        public void Show() => IsShowing = true;
        public void Dismiss() => IsShowing = false;

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog _dialog = new AlertDialog();

            public Builder(Context context) { }

            /// <summary>
            /// Returns the same dialog on every call; Android's Builder makes a new dialog each
            /// time.
            /// </summary>
            public AlertDialog Create() => _dialog;

            public Builder SetTitle(string title)
            {
                _dialog.SetTitle(title);
                return this;
            }

            public Builder SetMessage(string message)
            {
                _dialog.SetMessage(message);
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.SetButton(text, handler);
                return this;
            }

            public AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }
        }
    }

    public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }

    /// <summary>Where the device stand-in drives an activity's lifecycle, in the order Android uses.</summary>
    public class Instrumentation
    {
        public void CallActivityOnCreate(Activity activity, Android.OS.Bundle savedInstanceState) => activity.OnCreate(savedInstanceState);
        public void CallActivityOnStart(Activity activity) => activity.OnStart();
        public void CallActivityOnResume(Activity activity) => activity.OnResume();
        public void CallActivityOnPause(Activity activity) => activity.OnPause();
        public void CallActivityOnStop(Activity activity) => activity.OnStop();
        public void CallActivityOnDestroy(Activity activity) => activity.OnDestroy();
    }

    public class Application : ContextWrapper
    {
        public static Context Context { get; set; } = new Application();

        /// <summary>The main thread's context; the device sets it.</summary>
        public static System.Threading.SynchronizationContext SynchronizationContext { get; set; }

        public Application() : base(null) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string[] DataSchemes { get; set; }
        public string DataPath { get; set; }
    }

    [Flags]
    public enum NotificationFlags { AutoCancel = 16 }

    public class Notification : Java.Lang.Object
    {
        public NotificationFlags Flags { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
    }

    /// <summary>Keeps the notifications shown, by id.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        public Dictionary<int, Notification> Shown { get; } = new Dictionary<int, Notification>();

        public void Notify(int id, Notification notification) => Shown[id] = notification;
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void PutString(string key, string value) => _values[key] = value;
        public string GetString(string key) => _values.TryGetValue(key, out var value) ? value as string : null;
    }

    public enum BuildVersionCodes { N = 24, O = 26, Q = 29 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at Q; on a device this is the running system's version.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryPictures = "Pictures";

        /// <summary>
        /// A path under the host's temp folder, not created here, in place of the device's shared
        /// storage.
        /// </summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sdcard", type));
    }
}

namespace Android
{
    /// <summary>The platform's own resources that the app names.</summary>
    public static class Resource
    {
        public static class Color
        {
            public const int White = 0x0106000b;
        }

        public static class Id
        {
            public const int Content = 0x01020002;
        }
    }
}
