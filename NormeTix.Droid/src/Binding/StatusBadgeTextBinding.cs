/*
 * One-way MvvmCross target binding that copies a bound string into a StatusBadge's StatusText.
 */
using System;
using NormeTix.Droid.CustomViews;
using NormeTix.Droid.Extensions;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace NormeTix.Droid.Binding
{
    public class StatusBadgeTextBinding : MvxConvertingTargetBinding
    {
        private StatusBadge View => (Target as StatusBadge);

        public StatusBadgeTextBinding(StatusBadge target) : base(target)
        {
        }

        public override Type TargetType => typeof(StatusBadge);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        protected override void SetValueImpl(object target, object value)
        {
            // A null value fails the is-string test, so binding null leaves the previous text
            // showing instead of clearing it.
            if (value is string)
            {
                var text = (string)value;
                View.StatusText = text;
            }
        }

    }
}
