/*
 * One-way MvvmCross target binding that hands a bound collection to an ExtendedSpinner as its
 * ItemsSource; a value that is not an IList is dropped, so the spinner keeps its previous items.
 */
using System;
using System.Collections;
using NormeTix.Droid.CustomViews;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace NormeTix.Droid.Binding
{
    public class ExtendedSpinnerItemsSourceBinding : MvxConvertingTargetBinding
    {
        private ExtendedSpinner View => (Target as ExtendedSpinner);

        public ExtendedSpinnerItemsSourceBinding(ExtendedSpinner target) : base(target)
        {
        }

        public override Type TargetType => typeof(ExtendedSpinner);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected override void SetValueImpl(object target, object value)
        {
            // A null value also fails this test, so binding null does not clear the spinner.
            if (value is IList)
            {
                var list = (IList)value;
                View.ItemsSource = list;
            }
        }
    }
}
