/*
 * Route ID and name, with asset type IDs that can also be read or written as a comma-separated
 * string for storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NormeTix.Models.Composite
{
    public class InspectionRouteWithAssetTypes
    {
        public int InspectionRouteID { get; set; }
        public string InspectionRouteName { get; set; }
        public string AssetTypeIDString
        {
            get
            {
                return AssetTypeIDs == null ? null : string.Join(",", AssetTypeIDs);
            }
            set
            {
                // Parsing drops invalid, empty and zero entries, so "3,x,,7,0" gives [3, 7]; null
                // clears the list, and an empty string gives an empty list.
                if (value == null)
                    AssetTypeIDs = null;
                else
                    AssetTypeIDs = value.Split(',').ToList()
                    .ConvertAll((string idString) => int.TryParse(idString, out int id) ? id : 0)
                    .Where((int id) => id != 0).ToList();
            }
        }
        public List<int> AssetTypeIDs { get; set; }

    }
}
