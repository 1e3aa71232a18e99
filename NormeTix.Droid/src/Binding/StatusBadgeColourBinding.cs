/*
 * One-way MvvmCross target binding that takes a System.Drawing.Color from the view model, converts
 * it with ToAndroidColor and applies it to a StatusBadge; any other value is ignored.
 */
using System;
using System.Drawing;
using NormeTix.Droid.CustomViews;
using NormeTix.Droid.Extensions;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace NormeTix.Droid.Binding
{
    public class StatusBadgeColourBinding : MvxConvertingTargetBinding
    {
        private StatusBadge View => (Target as StatusBadge);

        public StatusBadgeColourBinding(StatusBadge target) : base(target)
        {
        }

        public override Type TargetType => typeof(StatusBadge);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected override void SetValueImpl(object target, object value)
        {
            // Color is a struct, so a null value never passes this check and leaves the badge
            // colour as it was.
            if (value is Color)
            {
                var color = (Color)value;
                View.SetColourFromColour(color.ToAndroidColor());
            }
        }

    }
}
