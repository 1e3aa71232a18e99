/*
 * Groups the options for a document list: its sections, header visibility (on by default), whether
 * adding is allowed, and an after-add callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NormeTix.LocalModels;
using NormeTix.Models;

namespace NormeTix.ViewModels
{
	public class DocumentListViewModelArguments
	{
		public List<DocumentListViewModelArgumentsSection> DocumentSections { get; set; }
        public bool ShowHeaders { get; set; } = true;
        public Func<Document, Task> PostAddDocument { get; set; }
		public bool CanAdd { get; set; }
	}
}
