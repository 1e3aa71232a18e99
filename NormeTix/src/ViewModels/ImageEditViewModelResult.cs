/*
 * Reports whether the image changed, along with the resulting image bytes as Skia data.
 */
namespace NormeTix.ViewModels {
	public class ImageEditViewModelResult {

		public bool Changed { get; set; }

		public SkiaSharp.SKData ImageData { get; set; }

	}
}
