/*
 * Colours a TextView's text by CapitalWorkTaskStatus when MvvmCross passes a new value to
 * SetValueImpl. The switch picks one of four Colour entries, converts it with ToAndroidColor and
 * hands it to SetTextColor. A value that is not a CapitalWorkTaskStatus skips the switch and keeps
 * the current text colour, while a status with no case of its own reaches the default branch.
 */
using System;
using Android.App;
using Android.Widget;
using NormeTix.ViewLogic.Enumerations;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using NormeTix.Droid.Extensions;

namespace NormeTix.Droid.Binding
{
    /// <summary>
    /// Sets text colour by task state. Unlike the badge binding, OnHold and any unlisted state fall
    /// to the default branch and turn black.
    /// </summary>
    public class TextColorForTaskStatusBinding : MvxConvertingTargetBinding
    {
        public TextColorForTaskStatusBinding(TextView target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(TextView);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        private TextView View => Target as TextView;

        protected override void SetValueImpl(object target, object value)
        {
            // Null fails this type test, so clearing the bound property does not reset the text to
            // black.
            if (value is CapitalWorkTaskStatus status)
            {
                switch (status)
                {
                    case CapitalWorkTaskStatus.NotStarted:
                        {
                            View.SetTextColor(Colour.TaskNotStarted.ToAndroidColor());
                            break;
                        }
                    case CapitalWorkTaskStatus.InProgress:
                        {
                            View.SetTextColor(Colour.TaskInProgress.ToAndroidColor());
                            break;
                        }
                    case CapitalWorkTaskStatus.Complete:
                        {
                            // Complete uses NormeTixGreen here rather than the TaskComplete colour
                            // the badge binding uses, so the text and the badge for a finished
                            // task can differ.
                            View.SetTextColor(Colour.NormeTixGreen.ToAndroidColor());
                            break;
                        }
                    default:
                        {
                            // OnHold lands here; for example, an OnHold task shows black text
                            // while its badge shows the TaskInProgress colour.
                            View.SetTextColor(Colour.Black.ToAndroidColor());
                            break;
                        }
                }
            }
        }
    }
}
