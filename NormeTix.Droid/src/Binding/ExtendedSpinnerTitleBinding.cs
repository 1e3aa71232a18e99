/*
 * Writes a bound string to an ExtendedSpinner's Title, one-way from the view model.
 */
using System;
using NormeTix.Droid.CustomViews;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace NormeTix.Droid.Binding
{
    public class ExtendedSpinnerTitleBinding : MvxConvertingTargetBinding
    {
        public ExtendedSpinnerTitleBinding(ExtendedSpinner target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(ExtendedSpinner);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        private ExtendedSpinner View => Target as ExtendedSpinner;

        protected override void SetValueImpl(object target, object value)
        {
            // Null is handled here because the string test below would skip it, so a null clears
            // the title. Any other non-string value is ignored and keeps the current title.
            if (value == null)
            {
                View.Title = null;
                return;
            }

            if (value is string stringValue)
            {
                View.Title = stringValue;
            }
        }
    }
}
