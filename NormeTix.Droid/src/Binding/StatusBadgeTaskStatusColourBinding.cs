/*
 * Turns a CapitalWorkTaskStatus into a colour on a StatusBadge when MvvmCross passes a new value
 * to SetValueImpl. Three colours cover the four listed states, because InProgress and OnHold share
 * one case body. Any other status, or a value that is not a task status, leaves the badge as it
 * was.
 */
using System;
using Android.App;
using NormeTix.Droid.CustomViews;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using NormeTix.Droid.Extensions;

namespace NormeTix.Droid.Binding
{
    /// <summary>
    /// Colours a StatusBadge by task state. Values not listed in the switch leave the badge colour
    /// unchanged.
    /// </summary>
    public class StatusBadgeTaskStatusColourBinding : MvxConvertingTargetBinding
    {
        /// <summary>
        /// The badge becomes Target and is read back through View on each update.
        /// </summary>
        public StatusBadgeTaskStatusColourBinding(StatusBadge target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(StatusBadge);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        private StatusBadge View => Target as StatusBadge;

        protected override void SetValueImpl(object target, object value)
        {
            // Null and values of other types fail this match and change nothing.
            if (value is CapitalWorkTaskStatus status)
            {
                switch (status)
                {
                    case CapitalWorkTaskStatus.NotStarted:
                        {
                            View.SetColourFromColour(Colour.TaskNotStarted.ToAndroidColor());
                            break;
                        }
                    // InProgress has no body of its own and falls through to the body it shares
                    // with OnHold, so both give TaskInProgress.
                    case CapitalWorkTaskStatus.InProgress:
                    // OnHold deliberately shares the InProgress colour on the badge.
                    case CapitalWorkTaskStatus.OnHold:
                        {
                            View.SetColourFromColour(Colour.TaskInProgress.ToAndroidColor());
                            break;
                        }
                    case CapitalWorkTaskStatus.Complete:
                        {
                            View.SetColourFromColour(Colour.TaskComplete.ToAndroidColor());
                            break;
                        }
                }
            }
        }
    }
}
