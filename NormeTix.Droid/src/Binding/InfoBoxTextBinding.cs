/*
 * Puts a bound string into an InfoBox's Text, one-way from the view model.
 */
using System;
using NormeTix.Droid.CustomViews;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace NormeTix.Droid.Binding
{
    public class InfoBoxTextBinding : MvxConvertingTargetBinding
    {
        public InfoBoxTextBinding(InfoBox target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(InfoBox);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        private InfoBox View => Target as InfoBox;

        protected override void SetValueImpl(object target, object value)
        {
            // Null and non-string values are ignored, so the box keeps its last text instead of
            // being cleared.
            if (value is string stringValue)
            {
                View.Text = stringValue;
            }
        }
    }
}
