/*
 * Colours a view's background from a hold point status in one direction only, from the view model
 * to the view. Passed gives ColourGood and every other status gives ColourBad. Any value that is
 * not that status type, null included, gives Orange.
 */
using static NormeTix.Constants;
using NormeTix.Droid.CustomViews;
using NormeTix.Droid.Extensions;
using DatabaseValue = NormeTix.DatabaseValue;

namespace NormeTix.Droid.Binding
{
    using System;
    using Android.Views;
    using MvvmCross.Binding;
    using MvvmCross.Binding.Bindings.Target;

    public class HoldPointLineStatusBinding : MvxConvertingTargetBinding
    {
        public HoldPointLineStatusBinding(View target)
            : base(target)
        {
        }

        /// <summary>
        /// SetValueImpl only calls SetBackgroundColor on the View base, so the whole badge is
        /// painted rather than its inner status text.
        /// </summary>
        public override Type TargetType => typeof(StatusBadge);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        private View View => Target as View;
        
        protected override void SetValueImpl(object target, object value)
        {
            if(value is DatabaseValue.CapitalWorkTaskHoldPointStatus)
            {
                var status = (DatabaseValue.CapitalWorkTaskHoldPointStatus) value;
                // Only Passed maps to ColourGood; every other status maps to ColourBad.
                View.SetBackgroundColor(status == DatabaseValue.CapitalWorkTaskHoldPointStatus.Passed ? Colour.ColourGood.ToAndroidColor() : Colour.ColourBad.ToAndroidColor());
            }
            else
            {
                // For example, an unset status arriving as null lands here and shows Orange.
                View.SetBackgroundColor(Colour.Orange.ToAndroidColor());
            }
        }

    }
}
