/*
 * Pairs an asset type's id and name with a company name for display.
 */
using System;

namespace NormeTix.Models.Composite
{
    public class AssetTypeWithCompanyName
    {
        public int _id { get; set; }
        public string Name { get; set; }
        public String CompanyName { get; set; }

        /// <summary>
        /// Name "Pump" with CompanyName "Depot" gives "Pump (Depot)"; a null CompanyName gives just
        /// "Pump".
        /// </summary>
        public override string ToString()
        {
            if (CompanyName != null)
                return Name + " (" + CompanyName + ")";

            return Name;
        }
    }
}
