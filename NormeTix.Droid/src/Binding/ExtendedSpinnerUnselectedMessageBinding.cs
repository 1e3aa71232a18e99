/*
 * Sets an ExtendedSpinner's UnselectedMessage from a bound string, one-way from the view model.
 */
using System;
using NormeTix.Droid.CustomViews;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace NormeTix.Droid.Binding
{
    public class ExtendedSpinnerUnselectedMessageBinding : MvxConvertingTargetBinding
    {
        public ExtendedSpinnerUnselectedMessageBinding(ExtendedSpinner target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(ExtendedSpinner);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        private ExtendedSpinner View => Target as ExtendedSpinner;

        protected override void SetValueImpl(object target, object value)
        {
            // There is no separate null case: null and non-string values alike leave the current
            // message unchanged.
            if (value is string stringValue)
            {
                View.UnselectedMessage = stringValue;
            }
        }
    }
}
