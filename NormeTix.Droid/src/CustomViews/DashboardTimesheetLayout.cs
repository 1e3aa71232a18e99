/*
 * Shows dashboard timesheet rows in a bound linear layout and turns row taps into a bindable
 * command. The adapter chooses a header or item template from each row's view model and registers
 * itself as the click listener of every row view. A click reads the row's data context from the
 * view tag and raises OnItemClick, which the layout forwards to ItemClick when that command can
 * run.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using NormeTix.ViewModels;
using MvvmCross.Base;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using System;
using System.Windows.Input;

namespace NormeTix.Droid.CustomViews
{
    public class DashboardTimesheetLayout : MvxLinearLayout
    {
        /// <summary>
        /// Both constructors subscribe to the adapter's click event. The type check means an
        /// adapter of another type is simply not subscribed.
        /// </summary>
        public DashboardTimesheetLayout(Context context, IAttributeSet attrs) : base(context, attrs, new DashboardTimesheetAdapter(context))
        {
            if (Adapter is DashboardTimesheetAdapter dashboardTimesheetAdapter)
            {
                dashboardTimesheetAdapter.OnItemClick += OnItemClick;
            }
        }

        public DashboardTimesheetLayout(Context context, IAttributeSet attrs, DashboardTimesheetAdapter adapter) : base(context, attrs, adapter)
        {
            if (Adapter is DashboardTimesheetAdapter dashboardTimesheetAdapter)
            {
                dashboardTimesheetAdapter.OnItemClick += OnItemClick;
            }
        }

        /// <summary>
        /// Set through binding. While it is null, taps do nothing.
        /// </summary>
        public ICommand ItemClick { get; set; }

        /// <summary>
        /// The tapped row's view model is the command parameter. CanExecute is checked first so
        /// that a disabled command is skipped.
        /// </summary>
        public void OnItemClick(object item, EventArgs e)
        {
            if (ItemClick != null && ItemClick.CanExecute(item))
            {
                ItemClick.Execute(item);
            }
        }
    }

    public class DashboardTimesheetAdapter : MvxAdapterWithChangedEvent, Android.Views.View.IOnClickListener
    {
        public event EventHandler OnItemClick;

        public DashboardTimesheetAdapter(Context context) : base(context)
        {
        }

        /// <summary>
        /// Timesheet counts get the item template and headers the header template. Any other data
        /// context keeps the template id passed in.
        /// </summary>
        protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            switch (dataContext)
            {
                case TimesheetCountViewModel timesheetCount:
                    templateId = Resource.Layout.view_dashboard_timesheet_item;
                    break;
                case TimesheetCountHeaderViewModel timesheetCountHeader:
                    templateId = Resource.Layout.view_dashboard_timesheet_header;
                    break;
            }

            // The base class inflates or reuses the view for the chosen template and binds the
            // data context to it.
            var item = base.GetBindableView(convertView, dataContext, parent, templateId);

            // The listener is set on every returned view, new or reused, so each row stays
            // clickable.
            item.SetOnClickListener(this);

            return item;
        }

        /// <summary>
        /// Only views whose tag is a data consumer raise the event, and only when someone has
        /// subscribed. Other clicks are ignored.
        /// </summary>
        public void OnClick(View view)
        {
            if (view?.Tag is IMvxDataConsumer dataConsumer && OnItemClick != null)
            {
                OnItemClick(dataConsumer.DataContext, new EventArgs());
            }
        }

        /// <summary>
        /// Reports two view types, matching the two templates chosen in GetBindableView.
        /// </summary>
        public override int ViewTypeCount
        {
            get
            {
                return 2;
            }
        }
    }
}
