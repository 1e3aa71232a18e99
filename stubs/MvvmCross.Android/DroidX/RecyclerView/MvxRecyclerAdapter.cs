// Stands in for MvvmCross's Android platform: the recycler adapter over ItemsSource. Rows carry no
// bindings here, so binding a row does nothing more.
using System.Collections;
using System.Linq;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace MvvmCross.DroidX.RecyclerView
{
    public class MvxRecyclerAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
    {
        public MvxRecyclerAdapter(IMvxAndroidBindingContext bindingContext)
        {
        }

        public IEnumerable ItemsSource { get; set; }

        public override int ItemCount => ItemsSource?.Cast<object>().Count() ?? 0;

        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
        }
    }
}
