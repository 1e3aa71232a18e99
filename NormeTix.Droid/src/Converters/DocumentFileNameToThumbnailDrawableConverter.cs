/*
 * Turns a document file name into a thumbnail Drawable for MvvmCross bindings. It loads the image
 * at the file service's thumbnail path and falls back to the generic document icon when the name
 * is null, no service is found, or no drawable can be built.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Converters;

namespace NormeTix.Droid.Converters
{
    public class DocumentFileNameToThumbnailDrawableConverter : MvxValueConverter<string, Drawable>
    {
        protected override Drawable Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return ContextCompat.GetDrawable(Application.Context, Resource.Drawable.ic_action_document);
            }

            // A file service passed as the binding parameter is used first; otherwise one is
            // resolved from the container.
            var fileService = (parameter as IFileService) ?? Mvx.IoCProvider.Resolve<IFileService>();
            var drawable = fileService == null ? null : Drawable.CreateFromPath(fileService.GetImagePath(ImageType.Thumbnails, value));

            if (drawable != null) return drawable;

            return ContextCompat.GetDrawable(Application.Context, Resource.Drawable.ic_action_document);
        }
    }
}
