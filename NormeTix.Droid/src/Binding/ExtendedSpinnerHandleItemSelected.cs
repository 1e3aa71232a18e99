/*
 * Hands an ICommand from the view model to an ExtendedSpinner's HandleItemSelected property,
 * one-way. The binding only stores the command on the spinner and never runs it.
 */
using System;
using System.Windows.Input;
using NormeTix.Droid.CustomViews;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace NormeTix.Droid.Binding
{
    public class ExtendedSpinnerHandleItemSelected : MvxConvertingTargetBinding
    {
        public ExtendedSpinnerHandleItemSelected(ExtendedSpinner target) : base(target)
        {
        }

        public override Type TargetType => typeof(ExtendedSpinner);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        private ExtendedSpinner View => Target as ExtendedSpinner;

        protected override void SetValueImpl(object target, object value)
        {
            // A null or non-command value is ignored, so the command assigned earlier stays on the
            // spinner.
            if (value is ICommand command)
            {
                View.HandleItemSelected = command;
            }
        }
    }
}
