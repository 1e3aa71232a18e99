/*
 * Argument object carrying the map item view model to open on selection.
 */
namespace NormeTix.ViewModels
{
    public class ItemSelectedCommandArguments
    {
        public IMapItemViewModel OpenViewModel { get; set; }
    }
}
