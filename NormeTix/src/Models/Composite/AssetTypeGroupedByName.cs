/*
 * Groups asset types that share a name, keeping one name, prefix and colour set for the whole
 * group. ToString returns only the name.
 */
using System.Collections.Generic;

namespace NormeTix.Models.Composite
{
    public class AssetTypeGroupedByName
    {
        public string AssetTypeName { get; set; }

        public string AssetTypePrefix { get; set; }

        public string AssetBackgroundColour { get; set; }

        public string AssetForegroundColour { get; set; }

        public List<AssetType> AssetTypes { get; set; }

        public override string ToString()
        {
            return AssetTypeName;
        }
    }
}
