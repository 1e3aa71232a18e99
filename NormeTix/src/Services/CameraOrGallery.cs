/*
 * Supplies a shared IMedia that defaults lazily to CrossMedia.Current and can be replaced by
 * assignment.
 */
using Plugin.Media.Abstractions;

namespace NormeTix.Services
{
    public static class CameraOrGallery
    {
        private static IMedia _media;
        public static IMedia Instance
        {
            get { return _media ?? (_media = Plugin.Media.CrossMedia.Current); }
            set { _media = value; }
        }
    }
}
