/*
 * Carries the newly selected tab's view model together with its index.
 */
namespace NormeTix.ViewModels {
	public class HomeViewModelTabChangedEventArgs {

		public MvvmCross.ViewModels.IMvxViewModel SelectedViewModel { get; set; }

		public int Index { get; set; }

	}
}
