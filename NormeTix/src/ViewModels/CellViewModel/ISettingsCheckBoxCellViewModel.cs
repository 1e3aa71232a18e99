namespace NormeTix.ViewModels.CellViewModel
{
    /// <summary>
    /// A settings cell, whatever the type of its id.
    /// </summary>
    public interface ISettingsCheckBoxCellViewModel
    {
        string Text { get; set; }
        bool Value { get; set; }
        bool HasChanged { get; set; }
    }
}
