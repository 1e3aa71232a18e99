/*
 * Keeps a view-model string and an ExtendedSpinner's SelectedText in step in both directions.
 * Values from the view model arrive through SetValueImpl, which writes only strings to the
 * spinner. Changes made by the user come from the spinner's ItemSelected event. SubscribeToEvents
 * attaches that handler and Dispose detaches it, and _subscribed records whether it was ever
 * attached.
 */
using System.Reflection;
using NormeTix.Droid.CustomViews;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace NormeTix.Droid.Binding
{
    /// <summary>
    /// Two-way binding between an ExtendedSpinner's SelectedText and a view-model string, pushing
    /// the selected text back when the user picks an entry.
    /// </summary>
    public class ExtendedSpinnerSelectedTextBinding : MvxPropertyInfoTargetBinding<ExtendedSpinner>
    {
        /// <summary>
        /// Set only after the handler is attached, and cleared when it is removed, so a second
        /// Dispose call does not unsubscribe again.
        /// </summary>
        private bool _subscribed;

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        public ExtendedSpinnerSelectedTextBinding(object target, PropertyInfo targetPropertyInfo)
            : base(target, targetPropertyInfo)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
            if (target is not ExtendedSpinner extendedSpinner)
            {
                return;
            }

            // Non-string values, including null, are ignored, so the spinner keeps its current
            // selection.
            if (value is string contentValue)
            {
                extendedSpinner.SelectedText = contentValue;
            }
        }

        public override void SubscribeToEvents()
        {
            var extendedSpinner = View;
            // With no spinner, nothing is attached and _subscribed stays false, so this binding
            // never reports user picks back to the view model.
            if (extendedSpinner == null)
            {
                MvxBindingLog.Trace($"Error - spinner is null in ExtendedSpinnerSelectedTextBinding");
                return;
            }

            _subscribed = true;
            extendedSpinner.ItemSelected += HandleItemSelected;
        }

        private void HandleItemSelected(object sender, ExtendedSpinnerItemSelectedEventArgs e)
        {
            var extendedSpinner = View;
            // The spinner may already be gone when the event fires, and then no value is sent.
            if (extendedSpinner == null)
            {
                return;
            }

            // Sends the picked item's text (null when cleared), as the spinner shows an item.
            FireValueChanged(e.Item?.ToString());
        }

        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
            if (isDisposing)
            {
                var spinner = View;
                if (spinner != null)
                {
                    if (_subscribed)
                    {
                        spinner.ItemSelected -= HandleItemSelected;
                        _subscribed = false;
                    }
                }
            }
        }
    }
}
