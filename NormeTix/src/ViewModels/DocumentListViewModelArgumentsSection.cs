using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.LocalModels;
using NormeTix.Models;

namespace NormeTix.ViewModels
{
	public class DocumentListViewModelArgumentsSection
	{
		public string Title { get; set; }
		public Func<Task<List<IdAndUniqueId>>> GetDocumentIds { get; set; }
		public bool CanDelete { get; set; }
        public bool CanEdit { get; set; } = true;
		public bool CanCopy { get; set; }
		public Func<Document, Task> PostDeleteDocument { get; set; }
		public string EmptyListMessage { get; set; }

		/// <summary>
		/// Removes or hides the link between a document and an item, chosen by the document's id.
		/// </summary>
		public static async Task GeneratePostDeleteDocument<T>
		(
			Document document,
			IWritableRepositoryAsync<T> repository,
			Expression<Func<T, bool>> expression
		) where T : class, ITable, new()
		{
			// A negative id marks a document not yet synced, so its link rows are deleted
			// outright; synced links are instead marked deleted.
			if (document._id < 0)
			{
				await repository.DeleteWhereAsync(expression);
			}
			else
			{
				// Only the first matching link is marked; if none matches, nothing is written.
				var itemDocument = await repository.FindAsync(expression);
				if (itemDocument != null)
				{
					itemDocument.Status = (int)DatabaseValue.Status.Deleted;
					await repository.UpdateAsync(itemDocument);
				}
			}
		}
	}
}
