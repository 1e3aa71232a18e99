using System.Collections.Generic;

namespace NormeTix.ViewModels
{
    /// <summary>
    /// Custom class passed in as the JSONParameters property of a navigation request
    /// </summary>
    public class InspectionMapViewArguments
    {
        /// <summary>
        /// Asset type IDs to show on the map; null and empty are passed on unchanged.
        /// </summary>
        public List<int> AssetTypeIds { get; set; }
    }
}
