namespace NormeTix.ViewModels
{
    /// <summary>
    /// A tab of the asset screen; it is prepared with the screen's arguments on its first visit.
    /// </summary>
    public interface IAssetTabViewModel
    {
        void Prepare(EditAssetViewArguments parameter);
    }
}
