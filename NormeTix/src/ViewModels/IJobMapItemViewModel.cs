using System.Drawing;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// A job or capital work drawn on the map.
    /// </summary>
    public interface IJobMapItemViewModel : IMapItemViewModel
    {
        Color? CapitalWorkBackColour { get; }
    }
}
