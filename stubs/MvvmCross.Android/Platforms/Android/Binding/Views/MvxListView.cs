// Stands in for MvvmCross's Android platform: a list view whose rows come from an IMvxAdapter; a
// tap on a row runs the ItemClick command with the row's item.
using System.Collections;
using System.Windows.Input;
using global::Android.Content;
using global::Android.Util;
using global::Android.Widget;

namespace MvvmCross.Platforms.Android.Binding.Views
{
    public class MvxListView : ListView
    {
        public MvxListView(Context context, IAttributeSet attrs) : this(context, attrs, new MvxAdapter(context))
        {
        }

        public MvxListView(Context context, IAttributeSet attrs, IMvxAdapter adapter) : base(context, attrs)
        {
            Adapter = adapter;
            adapter.ItemTemplateId = MvxAttributeHelpers.ReadListItemTemplateId(context, attrs);
            base.ItemClick += (sender, e) =>
            {
                var item = Adapter.GetRawItem(e.Position);
                if (ItemClick?.CanExecute(item) == true)
                    ItemClick.Execute(item);
            };
        }

        public IMvxAdapter Adapter { get; set; }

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

        public new ICommand ItemClick { get; set; }
    }
}
