namespace NormeTix.ViewModels
{
    /// <summary>
    /// A screen that holds an asset's attribute groups.
    /// </summary>
    public interface IAssetAttributesHandler
    {
    }
}
