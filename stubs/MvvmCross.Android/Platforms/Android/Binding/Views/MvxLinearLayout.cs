// Stands in for MvvmCross's Android platform: a linear layout whose rows come from an adapter. No
// layout pass runs here, so the rows are not made into child views.
using System.Collections;
using global::Android.Content;
using global::Android.Util;
using global::Android.Widget;

namespace MvvmCross.Platforms.Android.Binding.Views
{
    public class MvxLinearLayout : LinearLayout
    {
        public MvxLinearLayout(Context context, IAttributeSet attrs) : this(context, attrs, new MvxAdapterWithChangedEvent(context))
        {
        }

        public MvxLinearLayout(Context context, IAttributeSet attrs, MvxAdapterWithChangedEvent adapter) : base(context, attrs)
        {
            Adapter = adapter;
            adapter.ItemTemplateId = MvxAttributeHelpers.ReadListItemTemplateId(context, attrs);
        }

        public MvxAdapterWithChangedEvent Adapter { get; set; }

        public IEnumerable ItemsSource
        {
            get => Adapter.ItemsSource;
            set => Adapter.ItemsSource = value;
        }

        public int ItemTemplateId
        {
            get => Adapter.ItemTemplateId;
            set => Adapter.ItemTemplateId = value;
        }
    }
}
