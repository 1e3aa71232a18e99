namespace NormeTix.ViewModels
{
    /// <summary>
    /// An item (job, inspection, capital work task) held in a container.
    /// </summary>
    public interface IContainerContentViewModel
    {
        int? ContainerSortOrder { get; }
        int ID { get; }
        string UniqueID { get; }
    }
}
