/*
 * Sets a LinearLayout's horizontal gravity from the EditJobViewModel.SaveMode bound to it, one-way
 * from the view model.
 */
using System;
using Android.Views;
using Android.Widget;
using NormeTix.ViewModels;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace NormeTix.Droid.Binding
{
    /// <summary>
    /// Aligns the buttons by save mode: centred in NoAction mode, left-aligned in every other mode.
    /// </summary>
    public class ConfirmModeToAlignmentBinding : MvxTargetBinding
    {
        public ConfirmModeToAlignmentBinding(LinearLayout target) : base(target)
        {
        }

        public override Type TargetType => typeof(LinearLayout);
        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        private LinearLayout View => Target as LinearLayout;

        public override void SetValue(object value)
        {
            // Null and any value that is not a SaveMode are ignored, so the layout keeps whatever
            // gravity it was last given.
            if (value is EditJobViewModel.SaveMode mode)
            {
                if (mode == EditJobViewModel.SaveMode.NoAction)
                {
                    // Only the horizontal gravity is replaced; the layout's vertical gravity stays
                    // as it was.
                    View.SetHorizontalGravity(GravityFlags.CenterHorizontal);
                }
                else
                {
                    View.SetHorizontalGravity(GravityFlags.Left);
                }
            }
        }
    }
}
