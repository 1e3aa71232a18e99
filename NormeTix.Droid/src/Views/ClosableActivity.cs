/*
 * Lets the system back button close screens through their view models, giving fragments the first
 * chance to handle it. An activity built on ClosableActivity asks each closable fragment in its
 * fragment manager in turn. It closes its own view model only when no fragment handles the press,
 * and it ignores the press entirely while BackDisabled is set.
 */
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;

namespace NormeTix.Droid.Views
{
	public interface IClosableFragment<out TViewModel>
		where TViewModel : IClosableViewModel
	{
		bool OnBackPressed();
	}

	/// <summary>
	/// Its OnBackPressed closes the fragment's own view model and reports the press as handled.
	/// </summary>
	public class ClosableFragment<TViewModel> : MvxFragment<TViewModel>, IClosableFragment<TViewModel>
		where TViewModel : class, IClosableViewModel, IMvxViewModel
	{
		public virtual bool OnBackPressed()
		{
			ViewModel.CloseCommandAction();
			return true;
		}
	}

	public interface IClosableActivity<out TViewModel>
		where TViewModel : IClosableViewModel
	{
		bool BackDisabled { get; set; }
	}

	public class ClosableActivity<TViewModel> : MvxActivity<TViewModel>, IClosableActivity<TViewModel>
		where TViewModel : class, IClosableViewModel, IMvxViewModel
	{
		public bool BackDisabled { get; set; }

		/// <summary>
		/// Fragments are asked in the order the fragment manager lists them, and the first one that
		/// returns true ends the search.
		/// </summary>
		public override void OnBackPressed()
		{
			if (BackDisabled)
				return;

			var fragments = SupportFragmentManager.Fragments;
			bool handled = false;
			foreach (Fragment fragment in fragments)
			{
				// The interface is covariant in TViewModel, so a ClosableFragment of any reference
				// view model type that implements IClosableViewModel matches this test.
				if (fragment is IClosableFragment<IClosableViewModel> backPressedFragment)
				{
					handled = backPressedFragment.OnBackPressed();
					if (handled)
						break;
				}
			}

			if (handled)
				return;

			// This is reached only when no fragment handled the press, including when the fragment
			// manager holds none.
			ViewModel.CloseCommandAction();
		}
	}
}
