/*
 * Sets a view's width from a bound int scaled by DisplayHelper.DpiMultiplier, one-way from the
 * view model.
 */
using System;
using Android.Views;
using NormeTix.Droid.CustomViews;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace NormeTix.Droid.Binding
{
    public class ViewWidthBinding : MvxConvertingTargetBinding
    {
        public ViewWidthBinding(View target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(View);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        private View View => Target as View;

        protected override void SetValueImpl(object target, object value)
        {
            // Only an int is accepted, and null or other numeric types are ignored. For example, a
            // value of 100 with a multiplier of 3 gives a width of 300.
            if (value is int stringValue)
            {
                // The new width is written into the existing layout params and a layout request
                // is made here.
                View.LayoutParameters.Width = stringValue * DisplayHelper.DpiMultiplier; 
                View.RequestLayout();
            }
        }
    }
}
