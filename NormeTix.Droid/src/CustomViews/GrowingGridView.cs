/*
 * Grid view that reports its full content height rather than a scrolling height, so every row is
 * laid out when the grid sits inside another scrolling container.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.Views;

namespace NormeTix.Droid.CustomViews
{
    public class GrowingGridView : MvxGridView
    {
        public GrowingGridView(Context context, IAttributeSet attrs) : base(context, attrs)
        {

        }

        public GrowingGridView(Context context, IAttributeSet attrs, IMvxAdapter adapter) : base(context, attrs, adapter)
        {

        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The size is shifted right by two because the top two bits of a measure spec hold the
            // mode; this is the largest size that AT_MOST can carry.
            var mHeightMeasureSpec = MeasureSpec.MakeMeasureSpec(Int32.MaxValue >> 2, MeasureSpecMode.AtMost);
            base.OnMeasure(widthMeasureSpec, mHeightMeasureSpec);
        }
    }
}
