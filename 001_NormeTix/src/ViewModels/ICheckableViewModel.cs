namespace NormeTix.ViewModels
{
    /// <summary>
    /// An item of a multi-select list.
    /// </summary>
    public interface ICheckableViewModel
    {
        int ID { get; set; }
        string Name { get; set; }
        bool Checked { get; set; }
        int Status { get; set; }
    }
}
