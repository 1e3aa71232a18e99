namespace NormeTix.ViewModels
{
    /// <summary>
    /// An item a user can tick in a list.
    /// </summary>
    public interface ICheckableViewModel
    {
        int ID { get; set; }
        string Name { get; set; }
        bool Checked { get; set; }
        int Status { get; set; }
    }
}
