/*
 * Declares the criteria for selecting regions: company, top-level companies, user, specification,
 * region, a contained asset, a preference switch, and asset type and company ID lists. Joins and
 * Where return strings.
 */
using System.Collections.Generic;
using NormeTix.Models;
using NormeTix.Services;

namespace NormeTix.Data.DataServices.Regions
{
    public interface IRegionFilter
    {
        int? CompanyId { get; set; }
        List<int> TopLevelCompanyIds { get; set; }
        int? UserId { get; set; }
        int? SpecificationId { get; set; }
        int? RegionId { get; set; }
        int? ContainsAssetId { get; set; }
        bool? FilterOutNotPreferred { get; set; }

        /// <summary>
        /// Two more ID lists, for asset types and for asset type companies.
        /// </summary>
        List<int> AssetTypeIdsInContract { get; set; }
        List<int> AssetTypeCompanyIds { get; set; }

        string Joins();
        string Where();
    }
}
