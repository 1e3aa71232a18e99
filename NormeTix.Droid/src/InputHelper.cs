/*
 * Shows and hides the soft keyboard through the activity's InputMethodManager.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;

namespace NormeTix.Droid
{
    public static class InputHelper
    {
        public static void OpenKeyboard(Activity activity, View view)
        {
            InputMethodManager imm = (InputMethodManager) activity.GetSystemService(Context.InputMethodService);
            // Toggles with the forced flag instead of targeting a particular view.
            imm.ToggleSoftInput(ShowFlags.Forced, 0);
        }

        public static void CloseKeyboard(Activity activity)
        {
            InputMethodManager imm = (InputMethodManager) activity.GetSystemService(Context.InputMethodService);
            // Uses the focused view's window token; with nothing focused, a null token is passed.
            imm.HideSoftInputFromWindow(activity.CurrentFocus?.WindowToken, 0);
        }
    }
}
