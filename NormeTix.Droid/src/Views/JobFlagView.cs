/*
 * Shows a job flag screen as a closable activity whose toolbar Cancel and Save text views forward
 * taps to the view model's commands.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using NormeTix.ViewModels;
namespace NormeTix.Droid.Views
{
    [Activity(Label = "Flag", Theme = "@style/AppThemeNoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class JobFlagView : ClosableActivity<JobFlagViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.job_flag_view);

            // The buttons are looked up inside the toolbar view rather than the whole layout.
            var toolbar = FindViewById<View>(Resource.Id.toolbar);
            toolbar.FindViewById<TextView>(Resource.Id.cancelButton).Click += CancelButton_Click;
            toolbar.FindViewById<TextView>(Resource.Id.saveButton).Click += SaveButton_Click;
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            // A null CancelCommand makes the tap do nothing.
            ViewModel.CancelCommand?.Execute(null);
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            ViewModel.SaveCommand.Execute(null);
        }
    }
}
