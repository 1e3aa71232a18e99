/*
 * Plain container item carrying an ID and unique id; its sort order is always 0.
 */
namespace NormeTix.ViewModels
{
    public class BasicContainerItemViewModel : IContainerContentViewModel
    {
        public int? ContainerSortOrder { get { return 0; } }

        public int ID { get; set; }

        public string UniqueID { get; set; }
    }
}
