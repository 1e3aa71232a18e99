/*
 * Tints an ImageView's current drawable with a colour given as a hex string, one-way from the view
 * model.
 */
using System;
using Android.Graphics;
using Android.Widget;
using NormeTix.Droid.CustomViews;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace NormeTix.Droid.Binding
{
    public class ImageColourBinding : MvxConvertingTargetBinding
    {
        public ImageColourBinding(ImageView target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(StatusBadge);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        private ImageView View => Target as ImageView;

        protected override void SetValueImpl(object target, object value)
        {
            if (value is string stringValue)
            {
                // Any leading '#' is trimmed before one is added back, so "FF0000" and "#FF0000"
                // both parse as "#FF0000".
                var c = Color.ParseColor("#" + stringValue.TrimStart('#'));
                // Mutate gives the drawable its own state, so the tint does not spread to other
                // views that use the same resource. If no drawable is set, nothing is tinted.
                View
                    .Drawable?
                    .Mutate()?
                    .SetColorFilter(c, PorterDuff.Mode.SrcIn);
            }
        }
    }
}
