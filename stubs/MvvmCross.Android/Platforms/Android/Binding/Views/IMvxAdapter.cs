// Stands in for MvvmCross's Android platform: a list adapter whose rows are the items of ItemsSource,
// each shown with the ItemTemplateId layout.
using System.Collections;
using global::Android.Widget;

namespace MvvmCross.Platforms.Android.Binding.Views
{
    public interface IMvxAdapter : IListAdapter
    {
        IEnumerable ItemsSource { get; set; }
        int ItemTemplateId { get; set; }
        object GetRawItem(int position);
    }
}
