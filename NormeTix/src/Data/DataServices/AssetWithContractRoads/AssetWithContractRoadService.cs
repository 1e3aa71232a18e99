/*
 * Builds SQL that joins assets to their active roads, contract assets and contract roads, runs it
 * through the readable repository, and returns rows, counts or single matches. Each result row
 * pairs one asset with at most one contract road and carries an ID made by Cantor-pairing the
 * asset and contract-road IDs. Listing and counting take join and where fragments from the filter.
 * They either append them straight after the base select, or split them between an inner asset
 * subquery and outer contract joins when the filter sets FasterWithSubquery. The lookup methods
 * append their own where clauses to the base select, and several of them keep only the first row
 * of an ordered result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NormeTix.Data.Repository;
using NormeTix.Models.Composite;
using DatabaseValue = NormeTix.DatabaseValue;

namespace NormeTix.Data.DataServices.AssetWithContractRoads
{
    public class AssetWithContractRoadService : IAssetWithContractRoadService
    {
        private readonly IReadableRepositoryAsync<AssetWithContractRoad> _repository;

        public AssetWithContractRoadService(IReadableRepositoryAsync<AssetWithContractRoad> repository)
        {
            _repository = repository;
        }


        /// <summary>
        /// Returns the shared select-and-join prefix without a where clause, so callers must append
        /// either filter joins or a where clause. The select is distinct because the outer joins
        /// can repeat an asset once per matching road, contract asset and contract road.
        /// </summary>
        private string GetBaseSelect(bool allowArchivedContractData)
        {
           
            // Produces a comparison suffix for the contract joins: with archived data allowed it
            // is "<>" Archived, so any non-archived status matches; otherwise it is "=" Active.
            var contractDataStatus = allowArchivedContractData ? $"<>{((int)DatabaseValue.Status.Archived)}" : $"={((int)DatabaseValue.Status.Active)}";

            // AssetWithContractRoadID is the Cantor pairing of asset ID a and contract road ID b
            // (0 when absent): ((a+b)(a+b+1)/2)+b. For example, asset 3 with contract road 2 gives
            // (5*6/2)+2 = 17, and asset 3 with no contract road gives 3*4/2 = 6. The product of
            // consecutive integers is even, so the division is exact.
            return $@"select distinct Asset._id as AssetID, Asset.UniqueID as AssetUniqueID, Asset.Code as AssetCode, Asset.Barcode as AssetBarcode, Asset.Name as AssetName, Asset.AssetTypeID as AssetTypeID, Asset.ClassificationID as AssetClassificationID, 
            Asset.ParentAssetID as AssetParentAssetID, Asset.Direction as AssetDirection, Asset.ChainageFrom as AssetChainageFrom, AssetType.CompanyID as AssetCompanyID, AssetType.AutoPilotPhoto as AssetTypeAutoPilotPhoto,
            ContractRoad._id as ContractRoadID, ContractRoad.SectionName as ContractRoadSectionName, ContractRoad.ChainageFromForward, ContractRoad.ChainageToForward, ContractRoad.ChainageFromReverse, ContractRoad.ChainageToReverse,
            ContractRoad.RoadID as RoadID, Road.UniqueID as RoadUniqueID, Asset.Stage, Asset.AlertNotes, ContractAsset.AlertNotes as ContractAlertNotes, Asset.Quantity, ifNull(ContractRoad.ContractID, ContractAsset.ContractID) as ContractID,
            ((Asset._id + ifNull(ContractRoad._id, 0)) * (Asset._id + ifNull(ContractRoad._id, 0) + 1) / 2) + ifNull(ContractRoad._id, 0) as AssetWithContractRoadID,
            ContractAsset.Status as ContractAssetStatus, ContractRoad.Status as ContractRoadStatus, ContractRoad.UniqueID as ContractRoadUniqueID
            from Asset 
            inner join AssetType on Asset.AssetTypeID = AssetType._id
            left outer join Road on Road.AssetID=Asset._id and Road.Status={(int)DatabaseValue.Status.Active}
            left outer join ContractAsset on Asset._id=ContractAsset.AssetID and ContractAsset.Status{contractDataStatus}
            left outer join ContractRoad on Road._id=ContractRoad.RoadID and ContractRoad.Status{contractDataStatus} ";
        }

        /// <summary>
        /// Builds the inner query for the subquery path, which covers asset, type, contract asset
        /// and road columns but no contract road columns; the outer query adds those. When the type
        /// name is not requested, the AssetTypeName column is still emitted as null, so the column
        /// set stays the same.
        /// </summary>
        private string GetSubquerySelect(bool allowArchivedContractData, bool includeAssetTypeName = false)
        {
            var contractDataStatus = allowArchivedContractData ? $"<>{((int)DatabaseValue.Status.Archived)}" : $"={((int)DatabaseValue.Status.Active)}";

            return $@"select distinct Asset._id as AssetID, Asset.UniqueID as AssetUniqueID, Asset.Code as AssetCode, Asset.Barcode as AssetBarcode, Asset.Name as AssetName, Asset.AssetTypeID as AssetTypeID, Asset.ClassificationID as AssetClassificationID, 
               Asset.ParentAssetID as AssetParentAssetID, Asset.Direction as AssetDirection, Asset.ChainageFrom as AssetChainageFrom, AssetType.CompanyID as AssetCompanyID, Road._id as RoadID, Road.UniqueID as RoadUniqueID, Asset.Stage, Asset.AlertNotes,
                ContractAsset.AlertNotes as ContractAlertNotes, Asset.Quantity, {(includeAssetTypeName ? $"AssetType.Name" : "null")} as AssetTypeName, AssetType.AutoPilotPhoto as AssetTypeAutoPilotPhoto
               from Asset
               inner join AssetType on Asset.AssetTypeID = AssetType._id               
               left outer join ContractAsset on Asset._id=ContractAsset.AssetID and ContractAsset.Status{contractDataStatus}
               left outer join Road on Road.AssetID=Asset._id and Road.Status={(int)DatabaseValue.Status.Active} ";
        }

        /// <summary>
        /// Lists asset and contract-road rows that match the filter, ordered by asset code, name,
        /// section and chainage. The filter fragments are spliced directly into the SQL text.
        /// </summary>
        public async Task<List<AssetWithContractRoad>> GetAssetWithContractRoads(IAssetWithContractRoadFilter filter, bool allowArchivedContractData, bool includeAssetTypeName)
        {
            if (filter.FasterWithSubquery)
            {
                var select = GetSubquerySelect(allowArchivedContractData, includeAssetTypeName);
                // With true, the filter supplies the joins and conditions that apply inside the
                // asset subquery; with false, it supplies those for the outer query.
                var int0Joins = await filter.Joins(true);
                var assetStatus = (int)DatabaseValue.Status.Active;
                var int0Where = await filter.WhereClause(true);

                // The filter's where fragment is appended after an existing condition, so it must
                // start with a connector such as "and" or be empty.
                var subQuery = $" where Asset.Status={assetStatus} {int0Where} ";
                var contractAssetStatus = allowArchivedContractData ? $"<>{((int)DatabaseValue.Status.Archived)}" : $"={((int)DatabaseValue.Status.Active)}";
                var contractFilter = contractAssetStatus;
                
                // As in the base select, both contract joins follow allowArchivedContractData.
                var int0ContractAsset = $"left outer join ContractAsset on Subquery.AssetID=ContractAsset.AssetID and ContractAsset.Status{contractAssetStatus} ";
                var int0ContractRoad = $"left outer join ContractRoad on Subquery.RoadID=ContractRoad.RoadID and ContractRoad.Status{contractFilter} ";
                
                var int1Joins = await filter.Joins(false);
                // Outside the subquery the Asset and Road tables are no longer in scope, so
                // references to their IDs in the outer joins are rewritten to the subquery's
                // AssetID and RoadID columns.
                var joins = int1Joins.Replace("Asset._id", "AssetID").Replace("Road._id", "Subquery.RoadID");
                var int1Where = await filter.WhereClause(false);
               
                // The outer query orders by the subquery aliases AssetCode and AssetName, because
                // the Asset table is not visible at this level; "where 1=1" lets the outer filter
                // fragment begin with "and".
                var query = $"select distinct Subquery.*, ContractRoad._id as ContractRoadID, ContractRoad.SectionName as ContractRoadSectionName, ContractRoad.ChainageFromForward, ContractRoad.ChainageToForward, ContractRoad.ChainageFromReverse, ContractRoad.ChainageToReverse, ifNull(ContractRoad.ContractID, ContractAsset.ContractID) as ContractID, ((Subquery.AssetID + ifNull(ContractRoad._id, 0)) * (Subquery.AssetID + ifNull(ContractRoad._id, 0) + 1) / 2) + ifNull(ContractRoad._id, 0) as AssetWithContractRoadID, ContractAsset.Status as ContractAssetStatus, ContractRoad.Status as ContractRoadStatus, ContractRoad.UniqueID as ContractRoadUniqueID from ({select}{int0Joins}{subQuery}) Subquery {int0ContractAsset}{int0ContractRoad}{joins} where 1=1 {int1Where} order by AssetCode, AssetName, ContractRoad.SectionName, ContractRoad.ChainageFromForward, ContractRoad.ChainageToReverse";
                return await _repository.ExecuteQuery(query);
            }

            // The plain path applies all filter joins and conditions in one query over the base
            // select, restricted to active assets.
            var assetDataStatus = (int)DatabaseValue.Status.Active;
            var joins2 = await filter.Joins();

            var where = await filter.WhereClause();

            return await _repository.ExecuteQuery($"{GetBaseSelect(allowArchivedContractData)}{joins2} where Asset.Status={assetDataStatus} {where} order by Asset.Code, Asset.Name, ContractRoad.SectionName, ContractRoad.ChainageFromForward, ContractRoad.ChainageToReverse");
                
        }

        /// <summary>
        /// Counts the rows GetAssetWithContractRoads would return for the same filter, using the
        /// same two query shapes and the same contract status rule.
        /// </summary>
        public async Task<int> CountAssetWithContractRoads(IAssetWithContractRoadFilter filter, bool allowArchivedContractData)
        {
            var contractFilter = allowArchivedContractData ? $"<>{((int)DatabaseValue.Status.Archived)}" : $"={((int)DatabaseValue.Status.Active)}";

            if (filter.FasterWithSubquery)
            {
                var select = GetSubquerySelect(allowArchivedContractData);
                var int0Joins = await filter.Joins(true);
                var assetStatus = (int)DatabaseValue.Status.Active;
                var int0Where = await filter.WhereClause(true);

                var subQuery = $" where Asset.Status={assetStatus} {int0Where} ";
                // As in the listing path, the count honours allowArchivedContractData in the
                // outer contract joins.
                var contractAssetStatus = contractFilter;
                var contractRoadStatus = contractFilter;
                var int0ContractAsset = $"left outer join ContractAsset on Subquery.AssetID=ContractAsset.AssetID and ContractAsset.Status{contractAssetStatus} ";
                var int0ContractRoad = $"left outer join ContractRoad on Subquery.RoadID=ContractRoad.RoadID and ContractRoad.Status{contractRoadStatus} ";
                var int1Joins = await filter.Joins(false);
                var joins = int1Joins.Replace("Asset._id", "AssetID").Replace("Road._id", "Subquery.RoadID");
                var int1Where = await filter.WhereClause(false);

                // Counting distinct pairing IDs counts distinct asset and contract-road pairs,
                // which matches the distinct rows of the listing.
                var query = $"select count(distinct ((Subquery.AssetID + ifNull(ContractRoad._id, 0)) * (Subquery.AssetID + ifNull(ContractRoad._id, 0) + 1) / 2) + ifNull(ContractRoad._id, 0)) from ({select}{int0Joins}{subQuery}) Subquery {int0ContractAsset}{int0ContractRoad}{joins} where 1=1 {int1Where}";

                return await _repository.ScalarAsync<int>(query);
            }
            
            var joins2 = await filter.Joins();
            var dataStatus = (int)DatabaseValue.Status.Active;
            var where = await filter.WhereClause();

            // This select repeats the joins of GetBaseSelect, so changes to either must be kept in
            // step for counts to agree with listings.
            var sql = $@"select count(distinct ((Asset._id + ifNull(ContractRoad._id, 0)) * (Asset._id + ifNull(ContractRoad._id, 0) + 1) / 2) + ifNull(ContractRoad._id, 0))
                                                    from Asset 
                                                    inner join AssetType on Asset.AssetTypeID = AssetType._id
                                                    left outer join Road on Road.AssetID=Asset._id and Road.Status={(int)DatabaseValue.Status.Active}
                                                    left outer join ContractAsset on Asset._id=ContractAsset.AssetID and ContractAsset.Status{contractFilter}
                                                    left outer join ContractRoad on Road._id=ContractRoad.RoadID and ContractRoad.Status{contractFilter} ";
            return await _repository.ScalarAsync<int>($"{sql}{joins2} where Asset.Status={dataStatus} {where} " + 
                                                            "order by Asset.Code, Asset.Name, ContractRoad.SectionName, ContractRoad.ChainageFromForward, ContractRoad.ChainageToReverse");
        }

        /// <summary>
        /// Returns the first row for the asset ID, or null when nothing matches. When contractId is
        /// given, only rows whose contract asset belongs to that contract are kept, which excludes
        /// rows with no contract asset.
        /// </summary>
        public async Task<AssetWithContractRoad> WithAssetId(int assetId, int? contractId = null, bool allowArchivedContractData = false)
        {
            var contractClause = contractId == null ? "" : $" and ContractAsset.ContractID = {contractId}";
            return (await _repository.ExecuteQuery($"{GetBaseSelect(allowArchivedContractData)} where Asset._id={assetId}{contractClause}"))?.FirstOrDefault();
        }

        public async Task<List<AssetWithContractRoad>> WithBarcode(string barcode, int contractID, bool allowArchivedContractData)
        {
            // The barcode is bound as a parameter. A row matches the contract through its contract
            // road's contract when one is present, and otherwise through its contract asset's
            // contract.
            string query = $@"{GetBaseSelect(allowArchivedContractData)} where Asset.Barcode=? and IfNull(ContractRoad.ContractID, ContractAsset.ContractID) = {contractID}";
            return (await _repository.ExecuteQuery(query, barcode))?.ToList();
        }

        public async Task<AssetWithContractRoad> WithAssetUniqueId(string assetUniqueId, int? contractId = null, bool allowArchivedContractData = false)
        {
            var contractClause = contractId == null ? "" : $" and ContractAsset.ContractID = {contractId}";
            // The unique ID is bound to the "?" placeholder, and the optional contract clause is
            // appended after it as in WithAssetId.
            return (await _repository.ExecuteQuery($@"{GetBaseSelect(allowArchivedContractData)} where Asset.UniqueId=?" + contractClause, assetUniqueId))?.FirstOrDefault();
        }


        /// <summary>
        /// Returns the first row for the asset, ordered by section and chainage. A null
        /// contractRoadId leaves the contract road unconstrained.
        /// </summary>
        public async Task<AssetWithContractRoad> WithAssetIdAndContractRoadId(int assetId, int? contractRoadId, bool allowArchivedContractData)
        {
            var contractRoadClause = contractRoadId == null ? "" : $" and (ContractRoad._id = {contractRoadId})";

            // When archived data is excluded, the contract asset join only matches Active rows, so
            // this condition keeps only assets with an active contract asset.
            contractRoadClause += allowArchivedContractData ? "" : $" and ContractAsset._id is not null";
            return (await _repository.ExecuteQuery($"{GetBaseSelect(allowArchivedContractData)} where Asset._id={assetId}{contractRoadClause} order by ContractRoad.SectionName, ContractRoad.ChainageFromForward, ContractRoad.ChainageToReverse"))?.FirstOrDefault();
        }

        public async Task<List<AssetWithContractRoad>> WithAssetIdAndContractId(int assetId, int contractId, bool allowArchivedContractData)
        {
              // Returns every contract-road row of the asset under the given contract asset's
              // contract, in section and chainage order.
              return await _repository.ExecuteQuery($"{GetBaseSelect(allowArchivedContractData)} where Asset._id={assetId} and (ContractAsset.ContractId = {contractId}) order by ContractRoad.SectionName, ContractRoad.ChainageFromForward, ContractRoad.ChainageToReverse");            
        }

        /// <summary>
        /// Finds the asset's contract road, under the given contract, whose span on the chosen
        /// carriageway overlaps the open range from chainageFrom to chainageTo.
        /// </summary>
        public async Task<AssetWithContractRoad> WithAssetIdAndChainageRange(int assetId, int contractId, DatabaseValue.Carriageway carriageway, int chainageFrom, int chainageTo, bool allowArchivedContractData)
        {
            string chainageClause;
            string order;
            if (carriageway == DatabaseValue.Carriageway.Forward)
            {
                // The overlap test uses strict bounds. For a road from 100 to 200, a range from
                // 150 to 300 matches, but a range from 200 to 300 does not, because 200 > 200 is
                // false, so spans that only touch do not count.
                chainageClause =
                    $" ContractRoad.ChainageFromForward < {chainageTo} and ContractRoad.ChainageToForward > {chainageFrom}";
                order = "ContractRoad.ChainageFromForward desc";
            }
            else
            {
                // On the reverse carriageway, ChainageToReverse is used as the lower bound and
                // ChainageFromReverse as the upper bound of the span.
                chainageClause =
                    $" ContractRoad.ChainageToReverse < {chainageTo} and ContractRoad.ChainageFromReverse > {chainageFrom}";
                order = "ContractRoad.ChainageToReverse desc";
            }

            // Requiring both the contract road and the contract asset to be in the contract drops
            // rows without a contract road, because a null comparison is not true. The descending
            // order returns the span that starts latest first.
            var query = $@"{GetBaseSelect(allowArchivedContractData)} where Asset._id={assetId} and ContractRoad.ContractID={contractId} and ContractAsset.ContractID={contractId} and {chainageClause}
                            order by {order}, ContractRoad.SectionName";

            return (await _repository.ExecuteQuery(query))?.FirstOrDefault();
        }

        /// <summary>
        /// Finds the asset's contract road, under the given contract, whose span on the chosen
        /// carriageway contains the chainage, with both ends included.
        /// </summary>
        public async Task<AssetWithContractRoad> WithAssetIdAndChainage(int assetId, int contractId, DatabaseValue.Carriageway carriageway, int chainage, bool allowArchivedContractData)
        {
            string chainageClause;
            string order;
            if (carriageway == DatabaseValue.Carriageway.Forward)
            {
                // Both ends are inclusive, so chainage 200 matches spans from 100 to 200 and from
                // 200 to 300. The descending order then picks the span from 200 to 300, and
                // SectionName breaks ties.
                chainageClause =
                    $" ContractRoad.ChainageFromForward <= {chainage} and ContractRoad.ChainageToForward >= {chainage}";
                order = "ContractRoad.ChainageFromForward desc";
            }
            else
            {
                // For the reverse carriageway, the same containment test is applied with
                // ChainageToReverse as the low end and ChainageFromReverse as the high end.
                chainageClause =
                    $" ContractRoad.ChainageToReverse <= {chainage} and ContractRoad.ChainageFromReverse >= {chainage}";
                order = "ContractRoad.ChainageToReverse desc";
            }

            var query = $@"{GetBaseSelect(allowArchivedContractData)} where Asset._id={assetId} and ContractRoad.ContractID={contractId} and ContractAsset.ContractID={contractId} and {chainageClause}
                            order by {order}, ContractRoad.SectionName";

            return (await _repository.ExecuteQuery(query))?.FirstOrDefault();
        }
    }
}
