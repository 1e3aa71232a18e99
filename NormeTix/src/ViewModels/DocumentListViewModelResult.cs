/*
 * Carries one flag telling whether the documents were changed.
 */
using NormeTix.LocalModels;
using NormeTix.Models;

namespace NormeTix.ViewModels
{
	public class DocumentListViewModelResult
	{
		public bool Changed { get; set; }
	}
}
