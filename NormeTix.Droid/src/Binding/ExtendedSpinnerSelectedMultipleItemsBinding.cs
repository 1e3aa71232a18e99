/*
 * Two-way binding of an ExtendedSpinner's CheckedItems. A List<ICheckableViewModel> from the view
 * model is copied into the spinner, and the spinner's MultipleItemsSelected event sends
 * CheckedItems back. SubscribeToEvents attaches the handler and Dispose removes it. _subscribed
 * records whether attaching happened, so removal runs at most once.
 */
using System.Collections.Generic;
using System.Linq;
using NormeTix.Droid.CustomViews;
using NormeTix.ViewModels;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;

namespace NormeTix.Droid.Binding
{
    public class ExtendedSpinnerSelectedMultipleItemsBinding : MvxPropertyInfoTargetBinding<ExtendedSpinner>
    {
        private bool _subscribed;

        public override MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.TwoWay; }
        }

        public ExtendedSpinnerSelectedMultipleItemsBinding(object target, System.Reflection.PropertyInfo targetPropertyInfo)
            : base(target, targetPropertyInfo)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
            var spinner = target as ExtendedSpinner;
            if (spinner == null)
                return;
            // Only a List<ICheckableViewModel> is accepted. Null, arrays and other collection
            // types are ignored, leaving CheckedItems unchanged.
            if (value is List<ICheckableViewModel> list)
            {
                // ToList builds a new list, so the spinner and the view model do not share one
                // list object, although they do share the items in it.
                spinner.CheckedItems = list.OfType<ICheckableViewModel>().ToList();
            }
        }

        public override void SubscribeToEvents()
        {
            var spinner = View;
            if (spinner == null)
            {
                MvxBindingLog.Trace("Error - spinner is null in ExtendedSpinnerSelectedMultipleItemsBinding");
                return;
            }

            _subscribed = true;
            spinner.MultipleItemsSelected += HandleItemsSelected;
        }

        /// <summary>
        /// CheckedItems is sent back as read when the event fires; the event arguments are not
        /// used.
        /// </summary>
        private void HandleItemsSelected(object sender, ExtendedSpinnerMultipleItemsSelectedEventArgs e)
        {
            var target = View;
            if (target == null)
                return;

            FireValueChanged(target.CheckedItems);
        }

        /// <summary>
        /// Detaching happens only on explicit disposal, after base disposal, and only if
        /// SubscribeToEvents attached the handler.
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
                spinner.MultipleItemsSelected -= HandleItemsSelected;
                _subscribed = false;
            }
        }
    }
}
