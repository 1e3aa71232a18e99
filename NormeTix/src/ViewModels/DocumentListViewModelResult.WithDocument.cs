/*
 * Carries a single document back as the document list screen's result.
 */
using NormeTix.Models;

namespace NormeTix.ViewModels
{
    public class DocumentListViewModelResult 
    {
        public Document Document { get; set; }
    }
}
