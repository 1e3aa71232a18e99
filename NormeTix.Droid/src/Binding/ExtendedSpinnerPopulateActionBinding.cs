/*
 * Passes an asynchronous delegate from the view model to an ExtendedSpinner's PopulateAction,
 * one-way. The binding stores the delegate without invoking it.
 */
using System;
using System.Threading.Tasks;
using NormeTix.Droid.CustomViews;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace NormeTix.Droid.Binding
{
    public class ExtendedSpinnerPopulateActionBinding : MvxConvertingTargetBinding
    {
        public ExtendedSpinnerPopulateActionBinding(ExtendedSpinner target) : base(target)
        {
        }

        public override Type TargetType => typeof(ExtendedSpinner);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        private ExtendedSpinner View => Target as ExtendedSpinner;

        protected override void SetValueImpl(object target, object value)
        {
            // Null and any value that is not a Func<Task> are ignored, so the action assigned
            // earlier stays on the spinner.
            if (value is Func<Task> action)
            {
                View.PopulateAction = action;
            }
        }
    }
}
