using System.Collections.Generic;

namespace NormeTix.Data.DataServices.Contracts
{
    /// <summary>
    /// Builds SQL fragments for contract queries.
    /// </summary>
    public interface IContractFilter
    {
        int? CompanyId { get; set; }
        List<int> TopLevelCompanyIds { get; set; }
        int? UserId { get; set; }
        int? SpecificationId { get; set; }
        int? RegionId { get; set; }
        int? ContainsAssetId { get; set; }
        /// <summary>
        /// When true, contracts not marked as preferred are left out.
        /// </summary>
        bool? FilterOutNotPreferred { get; set; }
        List<int> AssetTypeIdsInContract { get; set; }
        List<int> InspectionTypeIdsInContract { get; set; }
        string RegionName { get; set; }

        // AssetTypeCompanyIds is about filtering against asset types that have companies set up to view list, does some kind of check on the findOutInspectable setting, 
        // to allow asset type to have "inspection types", but not really have any or something
        List<int> AssetTypeCompanyIds { get; set; }

        string Joins();
        string Where();
    }
}
