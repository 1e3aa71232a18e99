/*
 * ListPopupWindow backed by an MvvmCross adapter so its rows can be bound. The adapter builds rows
 * from ItemsSource and ItemTemplateId. Clicking a row runs HandleItemSelected with that row's item
 * and then dismisses the popup.
 */
using System;
using System.Collections;
using System.Windows.Input;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using MvvmCross.Binding.Attributes;
using MvvmCross.Platforms.Android.Binding.Views;
namespace NormeTix.Droid.CustomViews
{
	public class MvxListPopupWindow : ListPopupWindow
	{
		private IMvxAdapter _adapter;

		public MvxListPopupWindow(Context context, IAttributeSet attrs)
			: this(context, attrs, new MvxAdapter(context) { ItemTemplateId = Resource.Layout.layout_popup_list_item })
		{
		}

		public MvxListPopupWindow(Context context, IAttributeSet attrs, IMvxAdapter adapter)
			: base(context, attrs)
		{
			// A list item template id from the layout attributes replaces the adapter's own
			// template. A value of 0 or less keeps the adapter's template.
			int bindingFromAttributes = MvxAttributeHelpers.ReadListItemTemplateId(context, attrs);
			if (bindingFromAttributes > 0)
			{
				adapter.ItemTemplateId = bindingFromAttributes;
			}
			Adapter = adapter;
			this.ItemClick += OnItemClick;
		}

		/// <summary>
		/// Wraps an existing Java object. This constructor sets no adapter and subscribes no click
		/// handler.
		/// </summary>
		protected MvxListPopupWindow(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public IMvxAdapter Adapter
		{
			get
			{
				return _adapter;
			}
			set
			{
				var oldAdapter = _adapter;
				// Assigning the same adapter again is ignored. Assigning null detaches the list
				// without copying anything.
				if (oldAdapter == value)
					return;

				if (oldAdapter != null && value != null)
				{
					// move important values from old adapter to new adapter
					value.ItemTemplateId = oldAdapter.ItemTemplateId;
					value.ItemsSource = oldAdapter.ItemsSource;
				}

				SetAdapter(value);
				_adapter = value;
			}
		}

		[MvxSetToNullAfterBinding]
		public IEnumerable ItemsSource
		{
			get
			{
				return Adapter.ItemsSource;
			}
			set
			{
				Adapter.ItemsSource = value;
			}
		}

		public int ItemTemplateId
		{
			get
			{
				return Adapter.ItemTemplateId;
			}
			set
			{
				Adapter.ItemTemplateId = value;
			}
		}

		public ICommand HandleItemSelected { get; set; }

		private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			int position = e.Position;
			HandleSelected(position);
			this.Dismiss();
		}

		protected virtual void HandleSelected(int position)
		{
			var rawItem = Adapter.GetRawItem(position);
			// The click is ignored when no command is bound, the position has no item, or
			// CanExecute returns false. The popup still closes in OnItemClick.
			if (HandleItemSelected == null
				 || rawItem == null
				 || !HandleItemSelected.CanExecute(rawItem))
				return;

			HandleItemSelected.Execute(rawItem);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				// Removes the click handler that the public constructor added.
				this.ItemClick -= OnItemClick;
			}
		}
	}
}
