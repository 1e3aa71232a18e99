/*
 * Declares filter views for an ExtendedSpinner at three levels, each adding typed filter members
 * to the focus, enabling and spinner members of the non-generic base.
 */
using NormeTix.ViewModels.DropDown;
using Android.Views;

namespace NormeTix.Droid.CustomViews
{
	public interface IExtendedSpinnerFilterView
	{
		View View { get; }
		bool IsFocused { get;  }
		ExtendedSpinner Spinner { get; set; }
		void Enable(bool enable);
		void RequestFocus();
	}

	public interface IExtendedSpinnerFilterView<TKey, T>
		: IExtendedSpinnerFilterView
		where T : class
	{
		IDropDownCustomFilterViewModel<TKey, T> FilterViewModel { get; }
	}

	public interface IExtendedSpinnerFilterView<TKey, T, TFilter>
		: IExtendedSpinnerFilterView<TKey, T>
		where T : class
	{
		/// <summary>
		/// Hides the two-parameter FilterViewModel with a version that also carries the filter
		/// type.
		/// </summary>
		new IDropDownCustomFilterViewModel<TKey, T, TFilter> FilterViewModel { get; }
		View FilteringView { get; }
	}
}
