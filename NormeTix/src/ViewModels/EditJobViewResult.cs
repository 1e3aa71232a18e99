/*
 * Plain result bag EditJobViewModel returns as its MvvmCross result; unset values stay null or
 * false.
 */
namespace NormeTix.ViewModels
{
    public class EditJobViewResult
    {
        public int? JobID { get; set; }

        public string JobUniqueID { get; set; }

        public bool Changed { get; set; }

        public bool CreateNewLinkedJob { get; set; }

        public int? AssetTypeID { get; set; }
    }
}
