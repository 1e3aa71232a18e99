/*
 * Two-way binding of an ExtendedSpinner's SelectedItem. Values from the view model are written
 * straight to the spinner, and the spinner's ItemSelected event sends its current SelectedItem
 * back. SubscribeToEvents attaches the handler and Dispose detaches it. _subscribed records
 * whether a handler is attached, so removal happens at most once.
 */
using NormeTix.Droid.CustomViews;
using NormeTix.ViewModels;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;

namespace NormeTix.Droid.Binding
{
    public class ExtendedSpinnerSelectedItemBinding : MvxPropertyInfoTargetBinding<ExtendedSpinner>
    {
        private bool _subscribed;

        public override MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.TwoWay; }
        }

        public ExtendedSpinnerSelectedItemBinding(object target, System.Reflection.PropertyInfo targetPropertyInfo)
            : base(target, targetPropertyInfo)
        {
        }

        /// <summary>
        /// Null is passed on to SelectedItem unchanged rather than skipped.
        /// </summary>
        protected override void SetValueImpl(object target, object value)
        {
            var spinner = target as ExtendedSpinner;
            if (spinner == null)
                return;
            spinner.SelectedItem = value;
        }

        public override void SubscribeToEvents()
        {
            var spinner = View;
            if (spinner == null)
            {
                // This is only traced, not thrown. _subscribed stays false, so Dispose will not
                // try to detach a handler.
                MvxBindingLog.Trace("Error - spinner is null in ExtendedSpinnerSelectedItemBinding");
                return;
            }

            _subscribed = true;
            spinner.ItemSelected += HandleItemSelected;
        }

        /// <summary>
        /// The event arguments are not used; the value sent back is SelectedItem as read when the
        /// event fires.
        /// </summary>
        private void HandleItemSelected(object sender, ExtendedSpinnerItemSelectedEventArgs e)
        {
            var target = View;
            if (target == null)
                return;

            FireValueChanged(target.SelectedItem);
        }

        /// <summary>
        /// Base disposal runs first. Detaching happens only on explicit disposal, when isDisposing
        /// is true.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
            if (!isDisposing)
                return;

            var spinner = View;
            if (spinner == null)
                return;

            if (_subscribed)
            {
                spinner.ItemSelected -= HandleItemSelected;
                _subscribed = false;
            }
        }
    }
}
