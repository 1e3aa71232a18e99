/*
 * Shows asset attributes as a bound linear list, picking an input layout from each
 * AssetAttributeViewModel's field type. Number fields get extra setup after inflation: a
 * NumericFilter built from the attribute's Format plus a 10-character length cap, and a numeric
 * keyboard that allows a decimal point only when the format contains one. Items that are not
 * AssetAttributeViewModel, or whose field type matches no case, are inflated with the template id
 * the base adapter passed in.
 */
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using NormeTix.ViewModels;
using Google.Android.Material.TextField;
using MvvmCross.Platforms.Android.Binding.Views;
using System;
using static NormeTix.DatabaseValue;

namespace NormeTix.Droid.CustomViews
{
    public class AssetAttributeLayout : MvxLinearLayout
    {
        public AssetAttributeLayout(Context context, IAttributeSet attrs) : base(context, attrs, new AssetAttributeAdapter(context))
        {
        }
    }

    public class AssetAttributeAdapter : MvxAdapterWithChangedEvent
    {
        public AssetAttributeAdapter(Context context) : base(context)
        {
        }

        /// <summary>
        /// The view type is the integer value of the item's FieldType, so rows of one type reuse
        /// each other's recycled views; other items share type 0.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (GetRawItem(position) is InspectionTaskViewModel it)
                return (int)it.FieldType;

            return 0;
        }

        public override int ViewTypeCount => 7;

        protected override View? GetBindableView(View? convertView, object dataContext, ViewGroup? parent, int templateId)
        {
            View? view = null;

            if (dataContext is AssetAttributeViewModel model)
            {
                // Field types without a case leave templateId as passed in, so the base adapter's
                // default template is used.
                switch (model.FieldType)
                {
                    case DefinitionFieldType.Bit:
                        templateId = Resource.Layout.adapter_asset_attribute_boolean;
                        break;
                    case DefinitionFieldType.String:
                        templateId = Resource.Layout.adapter_asset_attribute_text;
                        break;
                    case DefinitionFieldType.Number:
                        templateId = Resource.Layout.adapter_asset_attribute_number;
                        break;
                    case DefinitionFieldType.Datetime:
                        templateId = Resource.Layout.adapter_asset_attribute_date;
                        break;
                }

                view = base.GetBindableView(convertView, dataContext, parent, templateId);

                // The filters and input type are set on every bind, so a recycled view always gets
                // the rules of the attribute it now shows.
                if (model.FieldType == DefinitionFieldType.Number)
                {
                    var editText = view.FindViewById(Resource.Id.adapter_asset_attribute_input) as TextInputEditText;
                    if (editText != null)
                    {
                        // Android applies every filter in turn, so an edit must pass both the
                        // number-format check and the 10-character limit.
                        editText.SetFilters(new IInputFilter[] {
                            new NumericFilter(model.Format ?? ""),
                            new InputFilterLengthFilter(10),
                        });

                        // For example, a Format of "0.00" gives a decimal keyboard, while "000" or
                        // a null Format gives whole numbers only.
                        if(model.Format?.Contains(".") == true)
                        {
                            editText.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal;
                        }
                        else
                        {
                            editText.InputType = InputTypes.ClassNumber;
                        }
                    }
                }
            }

            // Reached with view still null only when dataContext is not an
            // AssetAttributeViewModel.
            return view ?? base.GetBindableView(convertView, dataContext, parent, templateId);
        }
    }
}
