/*
 * Pushes a bound string into an ExtendedSpinner's FixedLabelText, one-way from the view model.
 */
using System;
using NormeTix.Droid.CustomViews;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace NormeTix.Droid.Binding
{
    public class ExtendedSpinnerFixedLabelBinding : MvxConvertingTargetBinding
    {
        public ExtendedSpinnerFixedLabelBinding(ExtendedSpinner target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(ExtendedSpinner);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        private ExtendedSpinner View => Target as ExtendedSpinner;

        protected override void SetValueImpl(object target, object value)
        {
            // Null needs its own branch because the string test below never matches null, so a
            // null clears the label. Any other non-string value is ignored and leaves the current
            // label in place.
            if (value == null)
            {
                View.FixedLabelText = null;
                return;
            }

            if (value is string stringValue)
            {
                View.FixedLabelText = stringValue;
            }
        }
    }
}
