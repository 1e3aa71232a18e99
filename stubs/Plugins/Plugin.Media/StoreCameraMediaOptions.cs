// Stand-in for Plugin.Media: how a photo is taken.
namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public bool SaveToAlbum { get; set; }
        public int CompressionQuality { get; set; }
        public bool? AllowCropping { get; set; }
    }
}
