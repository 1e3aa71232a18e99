/*
 * Shows a drawable in an ImageView, chosen by resource name. The bound string is looked up among
 * the drawables of the app's own package, and the image is set to that drawable or cleared. The
 * binding runs one-way, from view model to view.
 */
using System;
using Android.App;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace NormeTix.Droid.Binding
{
    public class ImageViewFileNameBinding : MvxConvertingTargetBinding
    {
        protected ImageView ImageView => Target as ImageView;

        /// <summary>
        /// A null ImageView is logged as an error, but construction still goes ahead.
        /// </summary>
        public ImageViewFileNameBinding(ImageView imageView) : base(imageView)
        {
            if (imageView == null)
            {
                MvxBindingLog.Error("Error - ImageView is null in ImageViewFileNameBinding");
            }
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public override Type TargetType => typeof(string);

        /// <summary>
        /// A null, empty or non-string value also yields resource id 0 and so clears the image. The
        /// cast uses the target parameter supplied by the base class.
        /// </summary>
        protected override void SetValueImpl(object target, object value)
        {
            // Get matching resource by name
            var context = Application.Context;
            // GetIdentifier returns 0 for an unknown name; in that case the image is cleared.
            var resourceId = string.IsNullOrEmpty(value as string) ? 0 : context.Resources.GetIdentifier((value as string), "drawable", context.PackageName);
            ((ImageView)target).SetImageDrawable(resourceId == 0 ? null : context.GetDrawable(resourceId));
        }
    }
}
