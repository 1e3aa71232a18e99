/*
 * Holds a checkable item; ToString returns Name, which is null when no name has been set.
 */
namespace NormeTix.ViewModels
{
    public class CheckableViewModel : ICheckableViewModel
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public bool Checked { get; set; }
        public int Status { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
