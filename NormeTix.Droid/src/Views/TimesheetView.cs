/*
 * Timesheet tab fragment that dismisses the keyboard and clears focus when the user taps anywhere
 * outside an input field. SetupUI walks the inflated view tree and attaches a tap handler to every
 * view except EditText and ExtendedSpinner. Rows the sections list adds later get the same
 * treatment through ChildViewAdded.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using NormeTix.Droid.CustomViews;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Binding.Views;

namespace NormeTix.Droid.Views
{
    /// <summary>
    /// MvvmCross places this fragment as a cacheable page in the tabs and viewpager of the activity
    /// for TimesheetTabViewModel.
    /// </summary>
    [MvxTabLayoutPresentation(TabLayoutResourceId = Resource.Id.tabs, ViewPagerResourceId = Resource.Id.viewpager, ActivityHostViewModelType = typeof(TimesheetTabViewModel), IsCacheableFragment = true)]
    [Register("TimesheetView")]
    public class TimesheetView : MvxFragment<TimesheetViewModel>
    {
        private View _view;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            _view = this.BindingInflate(Resource.Layout.timesheet_view, null);

            LinearLayout root = _view.FindViewById<LinearLayout>(Resource.Id.layout);

            SetupUI(root);

            // Section rows are added by binding after inflation, so each new child is set up when
            // it arrives.
            MvxLinearLayout headers = _view.FindViewById<MvxLinearLayout>(Resource.Id.list_TimesheetSections);
            headers.ChildViewAdded += ListTimesheetSections_ChildViewAdded;

            return _view;
        }

        private void ListTimesheetSections_ChildViewAdded(object sender, ViewGroup.ChildViewAddedEventArgs e)
        {
            SetupUI(e.Child);
        }

        /// <summary>
        /// Walks a view and, recursively, its children. EditText and ExtendedSpinner get no tap
        /// handler, so tapping them still gives focus and shows their own input.
        /// </summary>
        public void SetupUI(View view)
        {
            if (!(view is EditText) && !(view is ExtendedSpinner)
            )
            {
                view.Clickable = true;
                // Each call adds another handler, so a view passed in twice closes the keyboard
                // twice per tap.
                view.Click += (sender, e) => {
                    InputHelper.CloseKeyboard(Activity);
                    // Clearing focus may hand it to another view, so this repeats until nothing
                    // under the root holds focus or focus returns to the view just cleared.
                    View currentFocus = _view?.FindFocus();
                    while (currentFocus != null)
                    {
                        currentFocus?.ClearFocus();
                        View nextFocus = _view?.FindFocus();
                        if (nextFocus == currentFocus)
                            break;
                        currentFocus = nextFocus;
                    }
                };
            }

            if ((view is ViewGroup viewGroup) && !(view is ExtendedSpinner)) //ExtendedSpinner won't show popup list if this code is allowed to run
            {
                // Children are visited in index order, and each nested ViewGroup is walked the
                // same way.
                for (int i = 0; i < viewGroup.ChildCount; i++)
                {
                    View child = viewGroup.GetChildAt(i);
                    SetupUI(child); // Recursive call for nested children
                }
            }
        }
    }
}
