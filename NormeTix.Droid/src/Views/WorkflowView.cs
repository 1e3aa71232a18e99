/*
 * Fragment that inflates the workflow layout through MvvmCross binding and shows the
 * FromAlertButton control only while the view model's FromWorkflowItem is set.
 */
using System.Linq.Expressions;
using NormeTix.ViewModels;
using Android.Runtime;
using Android.Views;
using MvvmCross.ViewModels;
using MvvmCross.WeakSubscription;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Views.Fragments;

namespace NormeTix.Droid.Views
{
	public class WorkflowView : MvxFragment<WorkflowViewModel>
    {
        #region Fields

        /// <summary>
        /// Held in a field so the property-change subscription stays referenced while the fragment
        /// lives.
        /// </summary>
        private MvxPropertyChangedListener _fromWorkflowChanged;

        View _view = null;

        #endregion

        #region Methods

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // BindingInflate attaches the layout's bindings to the ViewModel. Passing false leaves
            // adding the view to the container for later.
            _view = this.BindingInflate(Resource.Layout.fragment_workflow_view, container, false);

            // The listener runs only when FromWorkflowItem changes, so until then the button keeps
            // the visibility set in the layout.
            _fromWorkflowChanged = new MvxPropertyChangedListener(ViewModel).Listen(
                () => ViewModel.FromWorkflowItem, ViewModel_FromWorkflowItem_Changed
           );

            return _view;
        }

        private void ViewModel_FromWorkflowItem_Changed()
        {
            MvxFrameControl frameControl = _view.FindViewById<MvxFrameControl>(Resource.Id.FromAlertButton);

            // Returns without change when the layout has no FromAlertButton.
            if (frameControl == null) return;

            if (ViewModel.FromWorkflowItem == null)
            {
                // Invisible hides the button but keeps its space in the layout, unlike Gone.
                frameControl.Visibility = ViewStates.Invisible;
            }
            else
            {
                frameControl.Visibility = ViewStates.Visible;
            }
        }
        #endregion
    }
}
