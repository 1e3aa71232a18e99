// Stands in for MvvmCross's Android platform: the list adapter. A row is the item's template in an
// MvxListItemView whose data context is the item.
using System.Collections;
using System.Linq;
using global::Android.Content;
using global::Android.Views;
using global::Android.Widget;

namespace MvvmCross.Platforms.Android.Binding.Views
{
    public class MvxAdapter : BaseAdapter, IMvxAdapter
    {
        public MvxAdapter(Context context)
        {
            Context = context;
        }

        protected Context Context { get; }

        /// <summary>
        /// Setting this here neither calls NotifyDataSetChanged nor watches the collection for
        /// changes, as MvvmCross's adapter does.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }

        public int ItemTemplateId { get; set; }

        public override int Count => ItemsSource?.Cast<object>().Count() ?? 0;

        public object GetRawItem(int position) => ItemsSource?.Cast<object>().ElementAtOrDefault(position);

        public override Java.Lang.Object GetItem(int position) => null;

        public override View GetView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent, ItemTemplateId);

        protected virtual View GetView(int position, View convertView, ViewGroup parent, int templateId) =>
            GetBindableView(convertView, GetRawItem(position), parent, templateId);

        protected virtual View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId) =>
            new MvxListItemView(Context, dataContext, templateId);
    }
}
