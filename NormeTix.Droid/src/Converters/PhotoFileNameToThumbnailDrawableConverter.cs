/*
 * Loads the thumbnail for a photo file name. It returns the placeholder photo drawable for a null
 * name or when the thumbnail cannot be decoded.
 */
using Android.App;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using NormeTix.Services;
using MvvmCross;
using MvvmCross.Converters;
using System;
using System.Globalization;

namespace NormeTix.Droid.Converters
{
    public class PhotoFileNameToThumbnailDrawableConverter : MvxValueConverter<string, Drawable>
    {
        protected override Drawable Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return ContextCompat.GetDrawable(Application.Context, Resource.Drawable.deficiency_photo);
            }

            // The parameter may supply the file service; otherwise the service is resolved from
            // the IoC container.
            var fileService = parameter as IFileService;
            if (fileService == null)
            {
                fileService = Mvx.IoCProvider.Resolve<IFileService>();
            }

            // Only the permanent thumbnail path is read, and there is no existence check.
            // CreateFromPath yields null for a missing or unreadable file, and the next step turns
            // that into the placeholder.
            var drawable = fileService == null ? null : Drawable.CreateFromPath(fileService.GetImagePath(ImageType.Thumbnails, value));

            if (drawable == null)
            {
                drawable = ContextCompat.GetDrawable(Application.Context, Resource.Drawable.deficiency_photo);
            }

            return drawable;
        }
    }
}
