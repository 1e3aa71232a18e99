/*
 * Draws a checkbox-style ImageButton for a bound boolean. The checked image is always shown, and
 * the state is carried by the background: a rounded rectangle that is tinted with the unchecked
 * colour when the value is false.
 */
using Android.App;
using Android.Graphics;
using Android.Widget;
using AndroidX.Core.Content;
using NormeTix.Droid.Extensions;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using System;

namespace NormeTix.Droid.Binding
{
    internal class NotifyExpertCheckboxBinding : MvxTargetBinding
    {
        public NotifyExpertCheckboxBinding(ImageButton target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(ImageButton);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        private ImageButton View => Target as ImageButton;

        public override void SetValue(object value)
        {
            // The image is set on every call, before the type test. So null or a non-boolean value
            // still shows the checked image but leaves the background unchanged.
            View.SetImageDrawable(ContextCompat.GetDrawable(Application.Context, Resource.Drawable.yellow_checkbox_checked));
            if (value is bool isChecked)
            {
                var drawable = ContextCompat.GetDrawable(Application.Context, Resource.Drawable.round_rectangle);
                if (!isChecked)
                {
                    // SrcAtop paints Colour.Unchecked over the rectangle's visible pixels. When
                    // the value is true, the freshly loaded rectangle is used untinted.
                    drawable.SetColorFilter(Colour.Unchecked.ToAndroidColor(), PorterDuff.Mode.SrcAtop);
                }
                View.Background = drawable;
            }
        }
    }
}
