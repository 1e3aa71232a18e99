using System;
using Android.App;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace NormeTix.Droid.Binding
{
    /// <summary>
    /// Loads a drawable by its resource name from this app's package and sets it as the ImageView's
    /// image.
    /// </summary>
    public class ImageViewFileNameBinding : MvxConvertingTargetBinding
    {
        protected ImageView ImageView => Target as ImageView;

        public ImageViewFileNameBinding(ImageView imageView) : base(imageView)
        {
            if (imageView == null)
            {
                MvxBindingLog.Error("Error - ImageView is null in ImageViewFileNameBinding");
            }
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public override Type TargetType => typeof(string);

        protected override void SetValueImpl(object target, object value)
        {
            // Get matching resource by name
            var context = Application.Context;
            // GetIdentifier returns 0 for an unknown name, and the 0 is passed on to GetDrawable
            // without checking it.
            var resourceId = context.Resources.GetIdentifier((value as string), "drawable", context.PackageName);
            ((ImageView)target).SetImageDrawable(context.GetDrawable(resourceId));
        }
    }
}
