/*
 * Nested scroll view that lets chosen descendant views keep touch gestures for themselves. When a
 * touch lands inside a registered view lying under this scroll view, it declines to intercept, so
 * the touch reaches that view instead of starting a scroll. All other touches follow the normal
 * scrolling logic.
 */
using System.Collections.Generic;
using AndroidX.Core.Widget;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace NormeTix.Droid.CustomViews
{
    public class InterceptNestedScrollView : NestedScrollView
    {
        public InterceptNestedScrollView(Context context) : base(context) { }

        public InterceptNestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public InterceptNestedScrollView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        private readonly List<View> _interceptViews = new List<View>();

        /// <summary>
        /// Null views and views already registered are ignored, so each view is kept once.
        /// </summary>
        public void AddInterceptView(View view)
        {
            if (view == null || _interceptViews.Contains(view))
                return;

            _interceptViews.Add(view);
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            if (_interceptViews.Count > 0)
            {
                var x = (int)ev.GetX();
                var y = (int)ev.GetY();

                var r = new Rect();

                // Event coordinates are relative to the visible area; adding the scroll offset
                // puts them in the same content coordinates that OffsetDescendantRectToMyCoords
                // produces.
                x += this.ScrollX;
                y += this.ScrollY;

                foreach (var view in _interceptViews)
                {
                    // Views not found under this scroll view are skipped, since the offset call
                    // throws for a view that is not a descendant.
                    if (ViewIsDescendant(view))
                    {
                        view.GetDrawingRect(r);

                        this.OffsetDescendantRectToMyCoords(view, r);

                        if (r.Contains(x, y))
                            return false;
                    }
                }

            }

            return base.OnInterceptTouchEvent(ev);
        }

        private bool ViewIsDescendant(View view)
        {
            var parent = view.Parent;

            while (parent != null)
            {
                parent = parent.Parent;
                if (parent == this)
                    return true;
            }

            return false;
        }
    }
}
