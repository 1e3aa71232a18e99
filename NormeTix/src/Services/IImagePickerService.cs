using System;
using System.Threading.Tasks;


namespace NormeTix.Services
{
    /// <summary>
    /// Platform image acquisition from camera or gallery, returning image data for later editing
    /// and resizing.
    /// </summary>
    public interface IImagePickerService
    {
        /// <summary>
        /// Get an image of some type. 
        /// A user gesture is required on the web platform in order to select a file.
        /// The postSourceAction is run after the user tapped a button to asked to take a photo or select a photo in the library, 
        /// but this occurred before the photo was taken or selected.  The allowCropping defaults to true on iOS when taking a photo / image, otherwise defaults to false
        /// but can be specified per method call
        /// On Android it could make sense to request the image in full size so that it is not resized when
        /// too large.  The resizing is done in the EditPhotoPageView so that it can work on iOS, Android, PWA etc
        /// But it probably makes sense to carry across the percentQuality value as that can then be applied after editing
        /// </summary>
        /// <param name="singleSelectFromGallery">Single file selection is requested (except on Android <= Kitkat)</param>
        /// <param name="forceTakeFromCamera">Just capture the image with the camera as a full size PictureFromCamera.  If this is specified cropping and submission of quality and size are not allowed.  The photo will be captured with the application defaults.</param>
        /// <returns>A byte array representing an image plus the path where the image has been copied if it was selected from the Gallery</returns>
        Task<GetImageResult> GetImage(
            int percentQuality = 80, 
            Func<Task<bool>> postSourceAction = null, 
            bool? allowCropping = null,
            bool singleSelectFromGallery = false,
            bool forceTakeFromCamera = false);

        /// <summary>
        /// Lower-level step behind GetImage for an already chosen source; isAndroid13plus is passed
        /// in by the caller rather than detected here.
        /// </summary>
        Task<GetImageResult> GetStreams(
            string source, 
            int percentQuality, 
            bool? allowCropping, 
            bool singleSelectFromGallery, 
            bool isAndroid13plus);

        /// <summary>
        /// Reports which image sources the device offers, so callers can skip choices that cannot
        /// work.
        /// </summary>
        Task<ImageSources> GetAvailableImageSources();
    }
}
