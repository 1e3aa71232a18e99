/*
 * Maps a settings menu icon value to its drawable resource. Six values have a case (account,
 * download, change password, menu, sign out and sync), and each call loads a fresh drawable from
 * the application context.
 */
using Android.App;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace NormeTix.Droid.Converters
{
    public class SettingIconConverter : MvxValueConverter<SettingItemIcon, Drawable>
    {
        protected override Drawable Convert(SettingItemIcon value, Type targetType, object parameter, CultureInfo culture)
        {
            // Every icon value needs its own case here. A value without one reaches the fallback
            // below instead of showing an icon.
            switch (value)
            {
                case SettingItemIcon.Account:
                    return ContextCompat.GetDrawable(Application.Context, Resource.Drawable.icon_account_cog);
                case SettingItemIcon.Download:
                    return ContextCompat.GetDrawable(Application.Context, Resource.Drawable.icon_arrow_down_circle);
                case SettingItemIcon.ChangePassword:
                    return ContextCompat.GetDrawable(Application.Context, Resource.Drawable.icon_change_password);
                case SettingItemIcon.Menu:
                    return ContextCompat.GetDrawable(Application.Context, Resource.Drawable.icon_menu_1);
                case SettingItemIcon.SignOut:
                    return ContextCompat.GetDrawable(Application.Context, Resource.Drawable.icon_sign_out);
                case SettingItemIcon.Sync:
                    return ContextCompat.GetDrawable(Application.Context, Resource.Drawable.icon_synchronise);

            }
            // Unmatched values return null rather than a default icon.
            return null;
        }
    }
}
