/*
 * Login screen, portrait only and kept awake while in front, where a user picks a recent account,
 * enters a password and signs in, either with credentials or through Microsoft. The toolbar, title
 * and back button follow ViewModel.Locked: when locked there is no up arrow and back is ignored.
 * OnPause and OnResume track a Suspended flag, so a build that finished while the screen was
 * paused leads to the home screen on return.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using NormeTix.Droid.Extensions;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Views;
using System;
using System.Collections.Generic;
using NormeTix.Droid.CustomViews;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace NormeTix.Droid.Views
{
    [Activity(Theme = "@style/AppThemeNoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class LoginView : MvxActivity<LoginViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.LoginView);
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);

            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            // The up arrow appears only when the screen is not locked.
            SupportActionBar.SetDisplayHomeAsUpEnabled(!ViewModel.Locked);
            SupportActionBar.SetDisplayShowTitleEnabled(false);
            toolbar.FindViewById<TextView>(Resource.Id.toolbarTitle).SetText(ViewModel.Locked ? "Asset Vision Locked" : "Switch User", TextView.BufferType.Normal);
            toolbar.NavigationClick += Toolbar_NavigationClick;

            var loginButton = FindViewById<Button>(Resource.Id.btnLogin);
            loginButton.Click += LoginButton_Click;

            var loginUsingMicrosoftButton = FindViewById<Button>(Resource.Id.btnMicrosoftLogin);
            loginUsingMicrosoftButton.Click += LoginUsingMicrosoftButton_Click;

            EditText editPassword = FindViewById<EditText>(Resource.Id.edtPassword);
            editPassword.EditorAction += EditPassword_EditorAction;

            FindViewById<RelativeLayout>(Resource.Id.loginView).Click += (sender, e) => InputHelper.CloseKeyboard(this);
            FindViewById<TextView>(Resource.Id.txtCopyright).Click += (sender, e) => ViewModel.CopyrightTapCommand.Execute(null);
            // The view model's WaitUntilNotTopmost hook is answered by the activity extension of
            // the same name, called with 1000.
            ViewModel.WaitUntilNotTopmost += async () => await this.WaitUntilNotTopmost(1000);

            AutoCompleteTextView editUsername = (AutoCompleteTextView)FindViewById(Resource.Id.edtUsername);

            // Each previous user becomes a RecentUser with Email from Name and FullName from
            // ToString; a null list gives an empty adapter.
            var users = ViewModel.AllPreviousUsers?.ConvertAll(u => new RecentUser { Email = u.Name, FullName = u.ToString() }) ?? new List<RecentUser>();

            var adapter = new AutoCompleteUserAdapter(this, Resource.Layout.username_autocomplete_item_layout, users);

            editUsername.Adapter = adapter;

            // Android treats a threshold of 0 or below as 1, so suggestions appear from the first
            // typed character.
            editUsername.Threshold = 0;
            editUsername.ItemClick += EditUsername_ItemClick;
        }

        private void EditUsername_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            FindViewById<EditText>(Resource.Id.edtPassword).RequestFocus();
        }

        void Toolbar_NavigationClick(object sender, Toolbar.NavigationClickEventArgs e)
        {
            ViewModel.CloseCommand.Execute();
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Clearing the flag lets the screen sleep while paused; the login buttons set it
            // again.
            Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
            ViewModel.Suspended = true;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // If a build completed while the screen was paused, resuming goes straight to home;
            // Suspended is then reset either way.
            if (ViewModel.Suspended && ViewModel.BuildCompleted)
                ViewModel.NavigateToHomeCommand.Execute();
            ViewModel.Suspended = false;
        }

        protected override void OnStop()
        {
            base.OnStop();
            ViewModel.ViewStoppedCommand?.Execute();
        }

        /// <summary>
        /// Only the keyboard's Go action logs in, and here login runs before the password masking
        /// check, the reverse of the order in LoginButton_Click.
        /// </summary>
        void EditPassword_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == Android.Views.InputMethods.ImeAction.Go)
            {
                InputHelper.CloseKeyboard(this);
                ViewModel.LoginCommand.Execute();

                //We must make sure the password is masked, if login failed 
                EditText editPassword = FindViewById<EditText>(Resource.Id.edtPassword);
                if (editPassword.TransformationMethod == null)
                    editPassword.TransformationMethod = new PasswordTransformationMethod();
            }
        }

        void LoginButton_Click(object sender, EventArgs e)
        {
            InputHelper.CloseKeyboard(this);

            //We must make sure the password is masked, if login failed 
            EditText editPassword = FindViewById<EditText>(Resource.Id.edtPassword);
            if (editPassword.TransformationMethod == null)
                editPassword.TransformationMethod = new PasswordTransformationMethod();

            ViewModel.LoginCommand.Execute();
            // Re-adds KeepScreenOn, which OnPause clears.
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);
        }
        void LoginUsingMicrosoftButton_Click(object sender, EventArgs e)
        {
            InputHelper.CloseKeyboard(this);

            ViewModel.LoginWithMicrosoftCommand.Execute();
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);
        }

        public override void OnBackPressed()
        {
            // While locked, back is swallowed and the user cannot leave this screen.
            if (!ViewModel.Locked)
                base.OnBackPressed();
        }
    }

    /// <summary>
    /// Derives from Java.Lang.Object so instances can be handed to the Java-side adapter; ToString,
    /// which returns FullName, maps to the Java toString.
    /// </summary>
    public class RecentUser : Java.Lang.Object
    {
        public string Email { get; set; }
        public string FullName { get; set; }

        public override string ToString()
        {
            return this.FullName;
        }
    }
}
