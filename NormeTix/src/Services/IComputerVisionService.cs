/*
 * Applies a privacy blur to an image passed and returned as object.
 */
namespace NormeTix.Services
{
    public interface IComputerVisionService
    {
        object PrivacyBlurPhoto(object image);
    }
}
