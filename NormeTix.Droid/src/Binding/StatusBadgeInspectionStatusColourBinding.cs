/*
 * Turns an InspectionStatus value from the view model into a colour on a StatusBadge. MvvmCross
 * hands each new value to SetValueImpl, which matches the status in a switch and calls
 * SetColourFromColour on the badge with a Colour entry converted by ToAndroidColor. A value that
 * is not an InspectionStatus, or a status without a case, changes nothing, so the badge keeps
 * whatever colour it last had.
 */
using System;
using NormeTix.Droid.CustomViews;
using NormeTix.Droid.Extensions;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace NormeTix.Droid.Binding
{
    /// <summary>
    /// Colours a StatusBadge by inspection state. Values not listed in the switch leave the badge
    /// colour unchanged.
    /// </summary>
    public class StatusBadgeInspectionStatusColourBinding : MvxConvertingTargetBinding
    {
        /// <summary>
        /// Stores the badge as the binding target; it is read back through View on every update.
        /// </summary>
        public StatusBadgeInspectionStatusColourBinding(StatusBadge target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(StatusBadge);

        /// <summary>
        /// OneWay means values flow only from the view model to the badge, never back.
        /// </summary>
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        /// <summary>
        /// Cast with as, so View is null if Target is not a StatusBadge; the switch works on View
        /// rather than on the target argument.
        /// </summary>
        private StatusBadge View => Target as StatusBadge;

        protected override void SetValueImpl(object target, object value)
        {
            // Null fails this pattern match, so clearing the bound property leaves the colour as
            // it is.
            if (value is InspectionStatus status)
            {
                switch (status)
                {
                    // NotStarted deliberately uses the same colour as Scheduled, so both states
                    // look identical to the user.
                    case InspectionStatus.NewInspection:
                        {
                            View.SetColourFromColour(Colour.InspectionScheduled.ToAndroidColor());
                            break;
                        }
                    // Planned gets the same InspectionScheduled colour as NewInspection above, so
                    // the two cannot be told apart on the badge.
                    case InspectionStatus.Planned:
                        {
                            View.SetColourFromColour(Colour.InspectionScheduled.ToAndroidColor());
                            break;
                        }
                    case InspectionStatus.Running:
                        {
                            View.SetColourFromColour(Colour.InspectionInProgress.ToAndroidColor());
                            break;
                        }
                    case InspectionStatus.Paused:
                        {
                            View.SetColourFromColour(Colour.InspectionPaused.ToAndroidColor());
                            break;
                        }
                    case InspectionStatus.Completed:
                        {
                            View.SetColourFromColour(Colour.InspectionComplete.ToAndroidColor());
                            break;
                        }
                }
            }
        }
    }
}
