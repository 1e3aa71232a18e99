/*
 * Shows the inspection-header form as a bound fragment, registers each entry in _handlers once the
 * layout is inflated, and unregisters them when the fragment's view is destroyed.
 */
using Android.OS;
using Android.Views;
using NormeTix.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views.Fragments;
using System.Collections.Generic;

namespace NormeTix.Droid.Views
{
	public class EditInspectionHeaderView : MvxFragment<EditInspectionHeaderViewModel>, IMvxBindingContextOwner
	{
		private readonly List<IHandler> _handlers = new List<IHandler>();

		private View _rootView;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			// attachToRoot is false: the container only supplies layout parameters, and the
			// fragment manager attaches the returned view itself.
			_rootView = this.BindingInflate(Resource.Layout.EditInspectionHeaderView, container, false);
			_handlers.ForEach(handler => handler.AddHandler());

			return _rootView;
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			_handlers.ForEach(h => h.RemoveHandler());
		}
	}
}
