/*
 * Region name with an optional company name.
 */
namespace NormeTix.Models.Composite
{
    public class RegionWithCompanyName
    {
        public int _id { get; set; }
        public string Name { get; set; }
        public string CompanyName { get; set; }
        /// <summary>
        /// Gives "A (B)" for Name "A" and CompanyName "B", and Name alone only when CompanyName is
        /// null; an empty CompanyName still adds " ()".
        /// </summary>
        public override string ToString()
        {
            if (CompanyName != null)
                return Name + " (" + CompanyName + ")";
            return Name;
        }
    }
}
