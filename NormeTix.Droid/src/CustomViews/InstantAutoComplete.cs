/*
 * An autocomplete text box that offers suggestions straight away. Filtering is allowed with no
 * text typed, gaining focus runs an empty filter, and every touch opens the dropdown. A chosen
 * item is written into the box as its email.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using NormeTix.Droid.Views;
using Java.Lang;

namespace NormeTix.Droid.CustomViews
{
    public class InstantAutoComplete : AutoCompleteTextView
    {
        public InstantAutoComplete(Context context) : base(context) { }
        public InstantAutoComplete(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public InstantAutoComplete(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        /// <summary>
        /// Returning true lets filtering run even when the field is empty, below the usual
        /// character threshold.
        /// </summary>
        public override bool EnoughToFilter()
        {
            return true;
        }

        protected override void OnFocusChanged(bool focused, [GeneratedEnum] FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            base.OnFocusChanged(focused, direction, previouslyFocusedRect);
            if (focused && Adapter != null)
            {
                // An empty constraint asks the adapter's filter for its full list. The adapter
                // check avoids filtering before an adapter is set.
                PerformFiltering(string.Empty, 0);
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // The dropdown is shown before the base handles the touch, so tapping a box that
            // already has focus still opens the list.
            ShowDropDown();
            return base.OnTouchEvent(e);
        }

        protected override ICharSequence ConvertSelectionToStringFormatted(Java.Lang.Object selectedItem)
        {
            var user = selectedItem as RecentUser;
            // The text placed in the box is the selected user's email rather than the item's
            // default string form.
            return base.ConvertSelectionToStringFormatted(user.Email);
        }
    }
}
