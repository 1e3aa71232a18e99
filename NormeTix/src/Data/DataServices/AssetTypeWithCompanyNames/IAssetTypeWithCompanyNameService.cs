/*
 * Declares a service that reads asset types paired with company names, either as a list for an
 * optional contract ID or as one by asset type ID.
 */
using NormeTix.Models.Composite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NormeTix.Data.DataServices.AssetTypeWithCompanyNames
{
    public interface IAssetTypeWithCompanyNameService
    {
        Task<List<AssetTypeWithCompanyName>> GetAssetTypes(int? contractId);
        Task<AssetTypeWithCompanyName> WithID(int assetTypeId);
    }
}
