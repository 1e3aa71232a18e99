/*
 * Gives an ExtendedSpinner an ICommand for its HandleMultipleItemsAccepted property, one-way from
 * the view model. The binding only assigns the command and never runs it.
 */
using System.Windows.Input;
using NormeTix.Droid.CustomViews;
using NormeTix.ViewModels;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;

namespace NormeTix.Droid.Binding
{
    public class ExtendedSpinnerSelectedMultipleItemsSetBinding : MvxPropertyInfoTargetBinding<ExtendedSpinner>
    {
        public override MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.OneWay; }
        }

        public ExtendedSpinnerSelectedMultipleItemsSetBinding(object target, System.Reflection.PropertyInfo targetPropertyInfo)
            : base(target, targetPropertyInfo)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
            // The target parameter comes from the base class; if it is not an ExtendedSpinner,
            // nothing is set.
            var spinner = target as ExtendedSpinner;
            if (spinner == null)
                return;
            // Null or non-command values leave the command assigned earlier in place.
            if (value is ICommand spinnerVM)
            {
                spinner.HandleMultipleItemsAccepted = spinnerVM;
            }
        }
    }
}
