/*
 * Runs read queries for InspectionType rows. Each query is built as SQL text and handed to one of
 * two injected repositories: the InspectionType repository for plain lists, and the
 * InspectionTypeAndContract repository when each row also carries a ContractID. Every query keeps
 * only active rows and orders them by name. GetInspectionTypes takes its extra conditions from an
 * InspectionTypeFilter, while the other methods inline contract IDs and other ids directly into
 * the text.
 */
namespace NormeTix.Data.DataServices.InspectionTypes
{
    using NormeTix.Data.Repository;
    using NormeTix.Models;
    using NormeTix.Models.Composite;
    using static NormeTix.DatabaseValue;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class InspectionTypeService : IInspectionTypeService
    {
        public InspectionTypeService(
            IWritableRepositoryAsync<InspectionType> repository,
            IReadableRepositoryAsync<InspectionTypeAndContract> inspectionTypeAndContractRepository)
        {
            this.Repository = repository;
            this.InspectionTypeAndContractRepository = inspectionTypeAndContractRepository;
        }

        public IWritableRepositoryAsync<InspectionType> Repository { get; }
        public IReadableRepositoryAsync<InspectionTypeAndContract> InspectionTypeAndContractRepository { get; }

        public async Task<List<InspectionType>> GetInspectionTypes(InspectionTypeFilter filter)
        {
            // The filter's Where fragments begin with " and", which is why they follow the fixed
            // Status condition. With the shown filter Joins adds nothing, so distinct only affects
            // rows that a filter's joins could multiply.
            var statement = $@"select distinct InspectionType.*
                              from InspectionType
                              {filter.Joins()}
                              where InspectionType.Status={(int)Status.Active}
                              {filter.Where()}
                              order by InspectionType.Name";

            return await Repository.ExecuteQuery(statement);
        }

        public async Task<List<InspectionType>> GetChildInspectionTypes(int parentInspectionType, int contractID, int? assetTypeID)
        {
            // Children are reached through active InspectionTypeLink rows from the parent and must
            // also be actively linked to the given contract. With assetTypeID null, only children
            // without an asset type pass. With assetTypeID 7, children whose AssetTypeID is null
            // or 7 pass.
            var statement = $@"select it.* 
                            from InspectionTypeLink l
                            inner join InspectionType it on l.ChildInspectionTypeID = it._id
                            inner join ContractInspectionType cit on it._id = cit.InspectionTypeID
                            where l.ParentInspectionTypeID={parentInspectionType}
                            and cit.ContractID = {contractID}
                            and (it.AssetTypeID is null{(!assetTypeID.HasValue ? string.Empty : $" or it.AssetTypeID = {assetTypeID}")})
                            and l.Status={(int)Status.Active} 
                            and it.Status={(int)Status.Active} 
                            and cit.Status={(int)Status.Active} 
                            order by it.Name";

            return await Repository.ExecuteQuery(statement);
        }

        public async Task<List<InspectionType>> GetSurveillanceInspectionTypes(List<int> contractIDs)
        {
            // Selects Surveillance types without an asset type that have at least one active link
            // to any listed contract. The exists subquery returns each type once, even when it is
            // linked to several of the contracts.
            var statement = $@"select it.* 
                              from InspectionType it
                              where it.AssetTypeID is null
                              and exists (select 1 from ContractInspectionType cit
                                          where cit.InspectionTypeID = it._id
                                          and cit.ContractID in ({string.Join(",", contractIDs)})
                                          and cit.Status={(int)Status.Active})
                              and (it.Category = {(int)InspectionTypeCategory.Surveillance})
                              and it.Status={(int)Status.Active} 
                              order by it.Name";

            return await Repository.ExecuteQuery(statement);
        }

        public async Task<List<InspectionTypeAndContract>> GetSurveillanceInspectionTypesWithContract(List<int> contractIds)
        {
            // Unlike GetSurveillanceInspectionTypes, the inner join yields one row per active
            // contract link. A type linked to contracts 1 and 2 therefore comes back twice, each
            // row with its own ContractID.
            return await InspectionTypeAndContractRepository.ExecuteQuery(
                    $@"select InspectionType.*, ContractInspectionType.ContractID
                    from InspectionType
                    inner join ContractInspectionType on ContractInspectionType.InspectionTypeID=InspectionType._id and ContractInspectionType.Status={(int)Status.Active}
                    where InspectionType.AssetTypeID is null
                    and (InspectionType.Category = {(int)InspectionTypeCategory.Surveillance})
                    and ContractInspectionType.ContractID in ({string.Join(",", contractIds)})
                    and InspectionType.Status={(int)Status.Active} 
                    order by InspectionType.Name");
        }

        public async Task<List<InspectionType>> GetModuleInspectionTypes(List<int> contractIds,
            int? category = null)
        {
            // By default both the Container and ParentedModule categories are accepted. A supplied
            // category replaces that pair with a single exact match.
            var categorySql = $"and (InspectionType.Category = {(int)InspectionTypeCategory.Container} or InspectionType.Category = {(int)InspectionTypeCategory.ParentedModule})";
            if (category.HasValue)
            {
                categorySql = $"and InspectionType.Category = {category}";
            }
            // Unlike the surveillance queries, this query places no constraint on AssetTypeID. The
            // exists subquery keeps each type to one row, however many listed contracts it is
            // linked to.
            var statement =
                $@"select InspectionType.*
                              from InspectionType
                              where exists (select 1 from ContractInspectionType
                                            where ContractInspectionType.InspectionTypeID = InspectionType._id
                                            and ContractInspectionType.ContractID in ({string.Join(",", contractIds)})
                                            and ContractInspectionType.Status={(int)Status.Active})
                              {categorySql}
                              and InspectionType.Status={(int)Status.Active}
                              order by InspectionType.Name";

            return await Repository.ExecuteQuery(statement);
        }
    }
}
