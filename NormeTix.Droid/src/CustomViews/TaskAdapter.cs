/*
 * List adapter for task fields that picks a row layout from each TaskViewModel's field type, using
 * a separate child layout for most types when the task belongs to another task. The view type for
 * recycling is the integer value of the item's field type. After binding, number rows get a
 * NumericFilter when the task defines decimal places, and no filter otherwise.
 */
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using NormeTix.ViewModels;
using MvvmCross.Platforms.Android.Binding.Views;
using System;

namespace NormeTix.Droid.CustomViews
{
    public class TaskAdapter : MvxAdapterWithChangedEvent
    {
        public TaskAdapter(Context context) : base(context)
        {
        }

        /// <summary>
        /// InspectionTaskViewModel is checked first, so an item of that type gets its view type
        /// from that FieldType; any other item gets 0.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var item = GetRawItem(position);

            if (item is InspectionTaskViewModel taskModel)
                return (int)taskModel.FieldType;

            if (item is TaskViewModel model)
                return (int)model.FieldType;

            return 0;
        }

        /// <summary>
        /// View types are enum values cast to int, so every FieldType value used must stay below
        /// this count.
        /// </summary>
        public override int ViewTypeCount => 18;

        protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            if (dataContext is TaskViewModel model)
            {
                // Signature, Label and Location have no child layout and look the same whatever
                // IsChildOfAnotherTask is. Types with no case keep the template id passed in.
                switch (model.FieldType)
                {
                    case DatabaseValue.TaskFieldType.Bit:
                        if (model.IsChildOfAnotherTask)
                            templateId = Resource.Layout.adapter_task_boolean_child;
                        else
                            templateId = Resource.Layout.adapter_task_boolean;
                        break;
                    case DatabaseValue.TaskFieldType.Image:
                        if (model.IsChildOfAnotherTask)
                            templateId = Resource.Layout.adapter_task_picture_child;
                        else
                            templateId = Resource.Layout.adapter_task_picture;
                        break;
                    case DatabaseValue.TaskFieldType.Signature:
                        templateId = Resource.Layout.adapter_task_signature;
                        break;
                    case DatabaseValue.TaskFieldType.Label:
                        templateId = Resource.Layout.adapter_task_section;
                        break;
                    case DatabaseValue.TaskFieldType.Location:
                        templateId = Resource.Layout.adapter_task_location;
                        break;
                    case DatabaseValue.TaskFieldType.Number:
                        if (model.IsChildOfAnotherTask)
                            templateId = Resource.Layout.adapter_task_number_child;
                        else
                            templateId = Resource.Layout.adapter_task_number;
                        break;
                    case DatabaseValue.TaskFieldType.String:
                        if (model.IsChildOfAnotherTask)
                            templateId = Resource.Layout.adapter_task_text_child;
                        else
                            templateId = Resource.Layout.adapter_task_text;
                        break;
                    case DatabaseValue.TaskFieldType.SingleSelectDropDown:
                        if (model.IsChildOfAnotherTask)
                            templateId = Resource.Layout.adapter_task_list_child;
                        else
                            templateId = Resource.Layout.adapter_task_list;
                        break;
                    case DatabaseValue.TaskFieldType.Datetime:
                        if (model.IsChildOfAnotherTask)
                            templateId = Resource.Layout.adapter_task_datetime_child;
                        else
                            templateId = Resource.Layout.adapter_task_datetime;
                        break;
                    case DatabaseValue.TaskFieldType.MultiSelectDropDown:
                        if (model.IsChildOfAnotherTask)
                            templateId = Resource.Layout.adapter_task_multiselectlist_child;
                        else
                            templateId = Resource.Layout.adapter_task_multiselectlist;
                        break;
                }
            }

            var view = base.GetBindableView(convertView, dataContext, parent, templateId);

            // The filter is reset on every bind because a recycled number row may have been set up
            // for a task with different decimal places.
            if (dataContext is TaskViewModel vm && vm.FieldType == DatabaseValue.TaskFieldType.Number)
            {
                var editText = view.FindViewById<EditText>(Resource.Id.adapter_task_input);
                if (editText != null)
                {
                    var allowedDecimalPlaces = vm.DecimalPlaces;
                    if (allowedDecimalPlaces.HasValue)
                    {
                        // The format allows a minus sign, ten integer digits and DecimalPlaces
                        // decimal digits; for example, 2 gives "-0000000000.00".
                        editText.SetFilters(new IInputFilter[] {
                            new NumericFilter("-" + new string('0', 10) + "." + new string('0', allowedDecimalPlaces.GetValueOrDefault())),
                        });
                    }
                    else
                    {
                        // An empty array clears any filter left from an earlier binding of this
                        // recycled view.
                        editText.SetFilters(new IInputFilter[0]);
                    }
                }
            }

            return view;
        }
    }
}
