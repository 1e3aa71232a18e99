namespace NormeTix.ViewModels
{
    /// <summary>
    /// The documents tab of the asset editor: the asset's document list.
    /// </summary>
    public class EditAssetDocumentViewModel : DocumentListViewModel
    {
    }
}
