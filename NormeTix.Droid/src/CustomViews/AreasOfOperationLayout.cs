/*
 * Shows a bound list of settings cells in a linear layout, inflating the check-box cell layout for
 * SettingsCheckBoxAndRadioCellViewModel items and the radio cell layout for every other item, then
 * letting the MvvmCross base adapter bind the view.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using NormeTix.ViewModels.CellViewModel;
using MvvmCross.Platforms.Android.Binding.Views;

namespace NormeTix.Droid.CustomViews
{
    public class AreasOfOperationLayout : MvxLinearLayout
    {
        public AreasOfOperationLayout(Context context, IAttributeSet attrs) : base(context, attrs, new AreasOfOperationAdapter(context))
        {
        }
    }

    public class AreasOfOperationAdapter : MvxAdapterWithChangedEvent
    {
        public AreasOfOperationAdapter(Context context) : base(context)
        {
        }

        public override int ViewTypeCount => 2;

        /// <summary>
        /// Whatever template id the caller passes is discarded; the choice depends only on the
        /// runtime type of the item being bound.
        /// </summary>
        protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            if (dataContext is SettingsCheckBoxAndRadioCellViewModel)
                templateId = Resource.Layout.cell_settings_check_box;
            else
                templateId = Resource.Layout.cell_settings_radio;

            return base.GetBindableView(convertView, dataContext, parent, templateId);
        }
    }
}
