// Stands in for MvvmCross's Android platform: an activity's or fragment's binding context. Layouts
// carry no bindings here, so inflating only inflates.
using global::Android.Content;
using global::Android.Views;

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public class MvxAndroidBindingContext : IMvxAndroidBindingContext
    {
        private readonly Context _context;
        private readonly IMvxLayoutInflaterHolder _layoutInflaterHolder;

        public MvxAndroidBindingContext(Context context, IMvxLayoutInflaterHolder layoutInflaterHolder, object source = null)
        {
            _context = context;
            _layoutInflaterHolder = layoutInflaterHolder;
            DataContext = source;
        }

        /// <summary>
        /// Setting this only stores the value, whereas MvvmCross's binding context also raises
        /// DataContextChanged and rebinds to the new source.
        /// </summary>
        public object DataContext { get; set; }

        private LayoutInflater LayoutInflater => _layoutInflaterHolder?.LayoutInflater ?? LayoutInflater.From(_context);

        public View BindingInflate(int resourceId, ViewGroup viewGroup) => LayoutInflater.Inflate(resourceId, viewGroup);

        public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot) => LayoutInflater.Inflate(resourceId, viewGroup, attachToRoot);
    }
}
