using System.Collections.Generic;

namespace NormeTix.ViewModels.CellViewModel
{
    /// <summary>
    /// A group of settings cells, whatever the type of their ids.
    /// </summary>
    public interface ISettingsCheckBoxGroupViewModel
    {
        List<ISettingsCheckBoxCellViewModel> AllSettings { get; set; }
    }
}
