/*
 * Loads a photo drawable from a file name by asking a file service for candidate paths and
 * decoding the first file that exists on disk. The service comes from the converter parameter when
 * that is an IFileService, otherwise from the MvvmCross IoC container. Paths are tried in a fixed
 * order: full size, thumbnail, temporary full size, then temporary thumbnail.
 */
using System;
using System.Globalization;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using NormeTix.Services;
using MvvmCross.Converters;

namespace NormeTix.Droid.Converters
{
    public class PhotoFileNameToDrawableConverter : MvxValueConverter<string, Drawable>
    {
        protected override Drawable Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null name returns the placeholder photo drawable without resolving or calling the
            // file service.
            if(value == null)
            {
                return ContextCompat.GetDrawable(Android.App.Application.Context, NormeTix.Droid.Resource.Drawable.deficiency_photo);
            }
            else
            {
                // A binding can supply its own service as the parameter. Any other parameter, or
                // none, falls back to the container.
                var fileService = parameter as IFileService;
                if (fileService == null)
                {
                    fileService = MvvmCross.Mvx.IoCProvider.Resolve<IFileService>();
                }
                // Each later image type is tried only when every earlier file is missing, so a
                // saved full-size photo always wins over its thumbnail or temporary copies.
                var filePath = fileService.GetImagePath(ImageType.FullSize, value);
                if (System.IO.File.Exists(filePath))
                {
                    // The existence check comes before CreateFromPath, so only a file present on
                    // disk is decoded.
                    return (fileService == null) ? ContextCompat.GetDrawable(Android.App.Application.Context, NormeTix.Droid.Resource.Drawable.deficiency_photo) : Drawable.CreateFromPath(filePath);
                }

                // Next is the thumbnail, then the not yet saved full-size and thumbnail files.
                filePath = fileService.GetImagePath(ImageType.Thumbnails, value);
                if (System.IO.File.Exists(filePath))
                {
                    return (fileService == null) ? ContextCompat.GetDrawable(Android.App.Application.Context, NormeTix.Droid.Resource.Drawable.deficiency_photo) : Drawable.CreateFromPath(filePath);
                }

                filePath = fileService.GetImagePath(ImageType.FullSizeTemp, value);
                if (System.IO.File.Exists(filePath))
                {
                    return (fileService == null) ? ContextCompat.GetDrawable(Android.App.Application.Context, NormeTix.Droid.Resource.Drawable.deficiency_photo) : Drawable.CreateFromPath(filePath);
                }
                
                filePath = fileService.GetImagePath(ImageType.ThumbnailsTemp, value);
                if (System.IO.File.Exists(filePath))
                {
                    return (fileService == null) ? ContextCompat.GetDrawable(Android.App.Application.Context, NormeTix.Droid.Resource.Drawable.deficiency_photo) : Drawable.CreateFromPath(filePath);
                }
                
                // When none of the four files exists, the result is null. A null name, by
                // contrast, gets the placeholder.
                return null;
            }
        }
    }
}
