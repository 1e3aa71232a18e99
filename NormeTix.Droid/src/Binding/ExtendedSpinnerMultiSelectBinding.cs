/*
 * Sets an ExtendedSpinner's IsMultiSelect flag from a bound boolean, one-way from the view model.
 */
using NormeTix.Droid.CustomViews;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using System;

namespace NormeTix.Droid.Binding
{
    public class ExtendedSpinnerMultiSelectBinding : MvxConvertingTargetBinding
    {
        public ExtendedSpinnerMultiSelectBinding(ExtendedSpinner target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(ExtendedSpinner);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        private ExtendedSpinner View => Target as ExtendedSpinner;

        protected override void SetValueImpl(object target, object value)
        {
            // Null or non-boolean values are skipped, so the spinner keeps its current selection
            // mode.
            if (value is bool boolValue)
            {
                View.IsMultiSelect = boolValue;
            }
        }
    }
}
