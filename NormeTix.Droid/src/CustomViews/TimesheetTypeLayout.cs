/*
 * Shows timesheet entries in a bound linear layout and turns focus changes in their time fields
 * into a bindable command. The adapter picks an asset layout for entries that have an AssetTypeId
 * and a description layout for the rest, then attaches one shared focus listener to each row's
 * start time, break, end time and hours fields. The listener looks up the row's current data
 * context and passes it through the adapter's OnFocus delegate to
 * TimesheetTypeLayout.OnFocusChange, which runs FocusChanged with that item. Both gaining and
 * losing focus run the command.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using NormeTix.Droid.CustomViews;
using NormeTix.Extensions;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Binding.Views;
using System;
using System.Windows.Input;

namespace NormeTix.Droid.CustomViews
{
    public class TimesheetTypeLayout : MvxLinearLayout
    {
        private TimesheetTypeAdapter _adapter;

        public TimesheetTypeLayout(Context context, IAttributeSet attrs) : base(context, attrs, new TimesheetTypeAdapter(context))
        {
            // The adapter is the one passed to the base constructor; linking its delegate here
            // sends focus events from any row to this layout.
            _adapter = Adapter as TimesheetTypeAdapter;

            if (_adapter != null)
                _adapter.OnFocus = OnFocusChange;
        }

        public ICommand FocusChanged { get; set; }

        /// <summary>
        /// hasFocus is ignored, so the command runs with the item both when a field gains focus and
        /// when it loses it.
        /// </summary>
        public void OnFocusChange(object item, bool hasFocus)
        {
            if (FocusChanged != null && FocusChanged.CanExecute(item))
            {
                FocusChanged.Execute(item);
            }
        }
    }

    public class TimesheetTypeAdapter : MvvmCross.Platforms.Android.Binding.Views.MvxAdapterWithChangedEvent
    {
        public TimesheetTypeAdapter(Context context) : base(context)
        {
        }

        public delegate void FocusDelegate(object item, bool hasFocus);

        public FocusDelegate OnFocus { get; set; }

        /// <summary>
        /// View type 1 is for asset entries and 0 for description entries and any other item, which
        /// matches the two templates in GetBindableView.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var item = GetRawItem(position);

            if (item is TimesheetTypeViewModel model)
            {
                if (model.AssetTypeId != null)
                    return 1;

                return 0;
            }

            return 0;
        }

        public override int ViewTypeCount => 2;

        protected override View? GetBindableView(View? convertView, object dataContext, ViewGroup? parent, int templateId)
        {
            if (dataContext is TimesheetTypeViewModel model)
            {
                if (model.AssetTypeId != null)
                {
                    templateId = Resource.Layout.timesheet_item_asset;
                }
                else
                {
                    templateId = Resource.Layout.timesheet_item_description;
                }
            }

            return base.GetBindableView(convertView, dataContext, parent, templateId);
        }

        /// <summary>
        /// Runs for each row shown, including recycled ones, so each view gets a new listener that
        /// replaces the one set before.
        /// </summary>
        protected override View GetView(int position, View convertView, ViewGroup parent, int templateId)
        {
            var view = base.GetView(position, convertView, parent, templateId);

            var focusListener = new TimesheetTypeFocusListener(OnFocus, view);

            var startTime = view.FindViewById<EditText>(Resource.Id.timesheet_item_start_time);
            if (startTime != null)
                startTime.OnFocusChangeListener = focusListener;

            var breakMins = view.FindViewById<EditText>(Resource.Id.timesheet_item_breakdurationedit);
            if (breakMins != null)
                breakMins.OnFocusChangeListener = focusListener;

            var endTime = view.FindViewById<EditText>(Resource.Id.timesheet_item_end_time);
            if (endTime != null)
                endTime.OnFocusChangeListener = focusListener;

            var hours = view.FindViewById<EditText>(Resource.Id.timesheet_item_hours);
            if (hours != null)
                hours.OnFocusChangeListener = focusListener;

            return view;
        }

        /// <summary>
        /// The item is read from the row's Tag at the moment focus changes, not when the listener
        /// is created, so a recycled row reports the item it shows now.
        /// </summary>
        private class TimesheetTypeFocusListener : Java.Lang.Object, View.IOnFocusChangeListener
        {
            private readonly View _rowView;
            private readonly FocusDelegate _focusDelegate;

            public TimesheetTypeFocusListener(FocusDelegate focusDelegate, View rowView)
            {
                _focusDelegate = focusDelegate;
                _rowView = rowView;
            }

            public void OnFocusChange(View v, bool hasFocus)
            {
                // Nothing is reported if the tag is not a data consumer or no delegate was set.
                if (_rowView?.Tag is MvvmCross.Base.IMvxDataConsumer dataConsumer
                    && _focusDelegate != null)
                {
                    _focusDelegate(dataConsumer.DataContext, hasFocus);
                }
            }
        }
    }
}
