/*
 * Declares the views that supply data to an ExtendedSpinner, with a generic form that exposes the
 * typed data-source view model.
 */
using NormeTix.ViewModels.DropDown;
using Android.Views;

namespace NormeTix.Droid.CustomViews
{
	public interface IExtendedSpinnerDataSourceView
	{
		View View { get; }
		ExtendedSpinner Spinner { get; set; }
		void Enable(bool enable);
	}

	public interface IExtendedSpinnerDataSourceView<TKey, T, TFilter>
		: IExtendedSpinnerDataSourceView
		where T : class
	{
		IDropDownCustomFilterDataSourceViewModel<TKey, T, TFilter> DataSourceViewModel { get; }
	}
}
