/*
 * Enables or disables an ExtendedSpinner from a bound boolean, one-way from the view model.
 */
using MvvmCross.Binding.Bindings.Target;
using System;
using NormeTix.Droid.CustomViews;
using MvvmCross.Binding;

namespace NormeTix.Droid.Binding
{
    public class ExtendedSpinnerEnabledBinding : MvxConvertingTargetBinding
    {
        public ExtendedSpinnerEnabledBinding(ExtendedSpinner target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(ExtendedSpinner);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        private ExtendedSpinner View => Target as ExtendedSpinner;

        protected override void SetValueImpl(object target, object value)
        {
            // Null or non-boolean values are ignored, so the spinner keeps its current Enabled
            // state. The write goes to the bound Target, not to the target parameter.
            if (value is bool boolValue)
            {
                View.Enabled = boolValue;
            }
        }
    }
}
