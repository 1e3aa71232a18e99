// Stands in for MvvmCross's Android platform: a list row, holding its item as data context; its Tag
// is itself, so a row's Tag gives its item.
using global::Android.Content;
using global::Android.Widget;
using MvvmCross.Base;

namespace MvvmCross.Platforms.Android.Binding.Views
{
    public class MvxListItemView : FrameLayout, IMvxDataConsumer
    {
        public MvxListItemView(Context context, object dataContext, int templateId) : base(context)
        {
            Id = templateId;
            DataContext = dataContext;
            Tag = this;
        }

        public object DataContext { get; set; }
    }
}
