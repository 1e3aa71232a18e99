/*
 * Groups settings for opening an image for editing: a title, a blank-canvas flag, an edit
 * permission and three optional image sources, each a nested type holding paths or ids.
 */
namespace NormeTix.ViewModels {
	public class ImageEditViewModelArguments {

		public string Title { get; set; }

		public bool BlankCanvas { get; set; }

		public class ByPaths {
			public string ThumbnailPath { get; set; }
			public string FilePath { get; set; }
		}

		public class ByPhoto {
			public int PhotoId { get; set; }
			public string PhotoUniqueId { get; set; }
		}

		public class ByDocument {
			public int DocumentId { get; set; }
			public string DocumentUniqueId { get; set; }
			public string FilePath { get; set; }
		}

		public ByPaths LoadByPath { get; set; }
		public ByPhoto LoadByPhoto { get; set; }
		public ByDocument LoadByDocument { get; set; }


		/// <summary>
		/// Defaults to true, so editing stays allowed unless a caller clears it.
		/// </summary>
		public bool CanEdit { get; set; } = true;

	}
}
