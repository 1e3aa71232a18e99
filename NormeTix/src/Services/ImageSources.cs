/*
 * Two flags marking whether the gallery and the camera are image sources.
 */
namespace NormeTix.Services
{
    public class ImageSources
    {
        public bool Gallery { get; set; }

        public bool Camera { get; set; }
    }
}
