/*
 * Resolves the classification that applies to an asset under a contract. The id-based overload
 * loads the asset, asset type and optional point, then hands them to the object overload. Assets
 * whose type has spatial type 1 are matched against active road classes covering their chainage.
 * Other assets use the classification on their active contract link or on the asset itself. If
 * neither gives an active classification of the asset type's company, the parent chain is walked
 * upward. Chainages are translated into each linear parent's road, and other parents supply their
 * own classification.
 */
namespace NormeTix.Data.DataServices.Classifications
{
    using NormeTix.Data.DataServices.Assets;
    using NormeTix.Data.Repository;
    using NormeTix.Extensions;
    using NormeTix.Models;
    using NormeTix.Services;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    /// <summary>
    /// Class: ClassificationService
    /// </summary>
    /// <seealso cref="NormeTix.Data.DataServices.Classifications.IClassificationService" />
    public class ClassificationService : IClassificationService
    {
        #region Private Readonly Properties
        private readonly IAssetService _assetService;
        private readonly IReadableRepositoryAsync<AssetType> _assetTypeRepository;
        private readonly IReadableRepositoryAsync<ContractAsset> _contractAssetRepository;
        private readonly IReadableRepositoryAsync<Point> _pointRepository;
        private readonly IPointAndChainageService _pointAndChainageService;
        private readonly IReadableRepositoryAsync<Road> _roadRepository;
        private readonly IReadableRepositoryAsync<RoadClass> _roadClassRepository;
        #endregion

        #region Constructors
        public ClassificationService(
            IAssetService assetService,
            IReadableRepositoryAsync<Models.AssetType> assetTypeRepository,
            IWritableRepositoryAsync<Classification> classificationRepository,
            IReadableRepositoryAsync<ContractAsset> contractAssetRepository,
            IReadableRepositoryAsync<Point> pointRepository,
            IPointAndChainageService pointAndChainageService,
            IReadableRepositoryAsync<Road> roadRepository,
            IReadableRepositoryAsync<RoadClass> roadClassRepository)
        {
            #region Assignments
            _assetService = assetService;
            _assetTypeRepository = assetTypeRepository;
            _contractAssetRepository = contractAssetRepository;
            _pointRepository = pointRepository;
            _pointAndChainageService = pointAndChainageService;
            _roadClassRepository = roadClassRepository;
            _roadRepository = roadRepository;
            Repository = classificationRepository;
            #endregion
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Every classification lookup in this class goes through this repository, and only the
        /// constructor assigns it.
        /// </summary>
        public IWritableRepositoryAsync<Classification> Repository { get; private set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Loads the inputs by id and delegates to the object overload. A null pointId skips the
        /// point lookup, so a spatial type 1 asset then resolves to null.
        /// </summary>
        public async Task<Classification> GetClassification(
            int assetId, // assetId
            int contractId, // contractId
            int assetTypeId, // assetTypeId
            int? roadId, // roadId
            int? pointId, // pointId
            DatabaseValue.Carriageway? carriageway,
            int? chainageFrom,
            int? chainageTo)
        {
            var asset = await _assetService.FindAssetCore(assetId);
            var assetType = await _assetTypeRepository.FindAsync(assetTypeId);
            var point = pointId == null
                ? null
                : await _pointRepository.FindAsync((int)pointId);

            return await GetClassification(
                asset,
                contractId,
                assetType,
                roadId,
                point,
                carriageway,
                chainageFrom,
                chainageTo);
        }

        public async Task<Classification> GetClassification(
            IAssetCore asset,
            int contractId,
            AssetType assetType,
            int? roadId,
            Point point,
            DatabaseValue.Carriageway? carriageway,
            int? chainageFrom,
            int? chainageTo)
        {
            // Classifications are scoped by the asset type's CompanyID, so without an asset type
            // nothing can be resolved.
            if (assetType == null)
            {
                return null;
            }

            if (assetType.SpatialType == 1)
            {
                // Road class matching needs a start chainage, and the point is passed on for
                // opposite carriageway conversion in linear parents. Without either, the result is
                // null and the parents are not tried.
                if (point == null || !chainageFrom.HasValue)
                {
                    return null;
                }

                // A null roadId becomes 0 and a null carriageway becomes the enum's zero value.
                // The parent chain is walked only when no road class yields a classification.
                return await GetClassificationForRoadClass(
                    assetType,
                    contractId,
                    roadId.GetValueOrDefault(),
                    carriageway.GetValueOrDefault(),
                    chainageFrom.GetValueOrDefault(),
                    chainageTo) ??
                    await GetClassificationFromParents(
                        asset, 
                        contractId, 
                        assetType, 
                        roadId, 
                        carriageway,
                        chainageFrom, 
                        chainageTo,
                        point);
            }
            else
            {
                // An active link between this asset and the contract takes priority. If that link
                // has no ClassificationID, or no link exists, the asset's own ClassificationID is
                // used.
                var contractAsset = await _contractAssetRepository.FindAsync(
                    ca =>
                        ca.AssetID == asset._id &&
                        ca.ContractID == contractId &&
                        ca.Status == (int)DatabaseValue.Status.Active);
                var classificationId = contractAsset?.ClassificationID ?? asset.ClassificationID;
                // The chosen classification must be active and belong to the asset type's company,
                // otherwise the parents are tried.
                var classification = await Repository.FindAsync(
                    c => c.Status == (int)DatabaseValue.Status.Active && c._id == classificationId &&
                        c.CompanyID == assetType.CompanyID);

                return classification ?? await GetClassificationFromParents(
                        asset,
                        contractId,
                        assetType,
                        roadId,
                        carriageway,
                        chainageFrom,
                        chainageTo,
                        point);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Finds active road classes on the road that match the chainage and contract, then maps
        /// their categories to the company's classification with the lowest SortOrder.
        /// </summary>
        private async Task<Classification> GetClassificationForRoadClass(
            AssetType assetType,
            int contractId,
            int roadId,
            DatabaseValue.Carriageway carriageway,
            int chainageFrom,
            int? chainageTo)
        {
            Expression<Func<RoadClass, bool>> predicate;
            // Forward chainages rise along the road, so a point x matches when From <= x <= To. A
            // range matches when it overlaps the class by more than an endpoint. For example,
            // range 150–250 matches class 100–200, but range 200–300 does not because 200 < 200
            // fails. A class with a null ContractID applies to every contract.
            if (carriageway == DatabaseValue.Carriageway.Forward)
            {
                if (chainageTo == null)
                {
                    predicate = rc => rc.Status == (int)DatabaseValue.Status.Active &&
                        rc.RoadID == roadId &&
                        rc.ChainageFromForward <= chainageFrom &&
                        rc.ChainageToForward >= chainageFrom &&
                        (rc.ContractID == null || rc.ContractID == contractId);
                }
                else
                {
                    predicate = rc => rc.Status == (int)DatabaseValue.Status.Active &&
                        rc.RoadID == roadId &&
                        rc.ChainageFromForward < chainageTo &&
                        chainageFrom < rc.ChainageToForward &&
                        (rc.ContractID == null || rc.ContractID == contractId);
                }
            }
            else
            {
                // On the reverse carriageway a point x matches when ChainageFromReverse >= x >=
                // ChainageToReverse. With a range, the class's reverse from must exceed
                // chainageFrom and its reverse to must be below chainageTo.
                if (chainageTo == null)
                {
                    predicate = rc => rc.Status == (int)DatabaseValue.Status.Active &&
                        rc.RoadID == roadId &&
                        rc.ChainageFromReverse >= chainageFrom &&
                        rc.ChainageToReverse <= chainageFrom &&
                        (rc.ContractID == null || rc.ContractID == contractId);
                }
                else
                {
                    predicate = rc => rc.Status == (int)DatabaseValue.Status.Active &&
                        rc.RoadID == roadId &&
                        rc.ChainageFromReverse > chainageFrom &&
                        rc.ChainageToReverse < chainageTo &&
                        (rc.ContractID == null || rc.ContractID == contractId);
                }
            }
            // Several road classes can match, and the Category of each is collected so any of them
            // can select a classification.
            var roadClasses = await _roadClassRepository.WhereAsync(predicate);
            var roadClassList = roadClasses?.ToList();
            var categories = roadClassList.ConvertAll(rc => rc.Category);

            // With no matching road class the result is null. Otherwise the active classifications
            // of the company whose RoadClass is among the categories are ordered by SortOrder, and
            // the first is returned.
            return roadClassList.IsNullOrEmpty() ? null
                : (await Repository.WhereAsync(c =>
                    c.Status == (int)DatabaseValue.Status.Active &&
                    categories.Contains(c.RoadClass) &&
                    c.CompanyID == assetType.CompanyID)).OrderBy(c => c.SortOrder).FirstOrDefault();
        }

        /// <summary>
        /// Walks from the asset's parent upward until some ancestor yields a classification or the
        /// chain ends.
        /// </summary>
        private async Task<Classification> GetClassificationFromParents(
            IAssetCore asset,
            int contractId,
            AssetType assetType,
            int? roadId,
            DatabaseValue.Carriageway? carriageway,
            int? chainageFrom,
            int? chainageTo,
            Point point)
        {
            // nextAssetChainageFrom holds the ChainageFrom of the asset directly below the parent
            // being examined, with 0 when unset. It is the offset used to move chainages onto a
            // linear parent's road.
            int? nextParentAssetId = asset.ParentAssetID;
            var nextCarriageway = carriageway;
            var nextChainageFrom = chainageFrom;
            var nextChainageTo = chainageTo;
            int nextAssetChainageFrom = asset.ChainageFrom ?? 0;
            IAssetCore nextChildAsset = asset;
            Classification classification = null;

            // If a parent cannot be loaded, its ParentAssetID reads as null, so the loop stops and
            // returns null.
            while (nextParentAssetId != null && classification == null)
            {
                var parentAsset = await _assetService.FindAssetCore((int)nextParentAssetId);
                var parentAssetType = parentAsset is null
                    ? null
                    : await _assetTypeRepository.FindAsync(parentAsset.AssetTypeID);

                if (parentAssetType?.SpatialType == 1)
                {
                    // When no carriageway was given, the original asset's Direction is cast to a
                    // carriageway, falling back to the zero value.
                    var classificationResult = await
                        GetClassificationFromLinearParent(
                            nextChildAsset,
                            contractId,
                            assetType,
                            roadId.GetValueOrDefault(),
                            (int)nextParentAssetId,
                            nextAssetChainageFrom,
                            nextCarriageway ?? (DatabaseValue.Carriageway?)(asset?.Direction ?? 0) ?? 0,
                            nextChainageFrom.GetValueOrDefault(),
                            nextChainageTo,
                            point,
                            _roadRepository);
                    // The translated carriageway and chainages are kept even when no
                    // classification matched. The next linear parent then receives values already
                    // expressed on this parent's road. A null result (a parent without a road)
                    // leaves them unchanged.
                    nextCarriageway = classificationResult?.Carriageway ?? nextCarriageway;
                    nextChainageFrom = classificationResult?.ChainageFrom ?? nextChainageFrom;
                    nextChainageTo = classificationResult?.ChainageTo ?? nextChainageTo;
                    classification = classificationResult?.Classification;
                }
                else
                {
                    // A parent that is not linear contributes only its own ClassificationID. That
                    // classification must still be active and belong to the original asset type's
                    // company.
                    if (parentAsset?.ClassificationID != null)
                    {
                        var classificationList = await Repository.WhereAsync(
                            c =>
                                c.Status == (int)DatabaseValue.Status.Active &&
                                c._id == parentAsset.ClassificationID &&
                                c.CompanyID == assetType.CompanyID);

                        classification = classificationList?.FirstOrDefault();
                    }
                }
                // Moves up one level: the current parent becomes the child whose ChainageFrom
                // offsets the next parent.
                if (classification == null)
                {
                    nextAssetChainageFrom = parentAsset?.ChainageFrom ?? 0;
                    nextChildAsset = parentAsset;
                    nextParentAssetId = parentAsset?.ParentAssetID;
                }
            }
            return classification;
        }

        /// <summary>
        /// Translates the child's chainages onto the parent's road, switching carriageway where
        /// needed, and looks up a road class classification there.
        /// </summary>
        private async Task<LinearParentClassification> GetClassificationFromLinearParent(
            IAssetCore asset,
            int contractId,
            AssetType assetType,
            int roadId,
            int parentAssetId,
            int childAssetChainageFrom,
            DatabaseValue.Carriageway carriageway,
            int chainageFrom,
            int? chainageTo,
            Point point,
            IReadableRepositoryAsync<Road> roadRepository)
        {
            // The parent's road is the first road whose AssetID is the parent asset. If there is
            // none, the caller keeps its current values.
            var parentRoadList = await roadRepository.WhereAsync(road => 
                road.AssetID == parentAssetId);
            var parentRoad = parentRoadList is null
                ? null
                : parentRoadList.FirstOrDefault();
            if (parentRoad == null)
            {
                return null;
            }

            // Only child Direction values 0 and 1 change anything. Other values query the parent
            // road with the chainages as given.
            switch (asset.Direction)
            {
                // For Direction 0, forward chainages are shifted by the child's start on the
                // parent. For example, child ChainageFrom 500 with chainages 20–80 gives 520–580.
                // A null chainageTo stays null.
                case 0:
                    switch (carriageway)
                    {
                        case DatabaseValue.Carriageway.Forward:
                            chainageFrom += childAssetChainageFrom;
                            chainageTo += childAssetChainageFrom;
                            break;
                        case DatabaseValue.Carriageway.Reverse:
                            {
                                // Reverse chainages are first mapped to the forward carriageway
                                // through the point service, using the original roadId. If no
                                // point is found, the values stay on the reverse carriageway and
                                // are not shifted.
                                var chainageValues = await _pointAndChainageService
                                    .GetOppositeCarriagewayValues(
                                        roadId,
                                        DatabaseValue.Carriageway.Reverse,
                                        point,
                                        chainageFrom);

                                if (!(chainageValues?.Point is null))
                                {
                                    carriageway = DatabaseValue.Carriageway.Forward;
                                    chainageFrom = (chainageValues.Chainage ?? 0) + childAssetChainageFrom;

                                    // The end chainage is converted by its own lookup. If that
                                    // lookup finds no point, chainageTo keeps its earlier value.
                                    if (chainageTo != null)
                                    {
                                        var chainageToValues = await _pointAndChainageService
                                            .GetOppositeCarriagewayValues(
                                                roadId,
                                                DatabaseValue.Carriageway.Reverse,
                                                point,
                                                chainageTo.Value);

                                        if (chainageToValues?.Point != null)
                                        {
                                            carriageway = DatabaseValue.Carriageway.Forward;
                                            chainageTo = (chainageToValues.Chainage ?? 0) + childAssetChainageFrom;
                                        }
                                    }
                                }
                                break;
                            }
                        default:
                            break;
                    }
                    break;
                // Direction 1 mirrors Direction 0: reverse chainages are shifted directly, and
                // forward chainages are converted to reverse before shifting.
                case 1:
                    if (carriageway == DatabaseValue.Carriageway.Reverse)
                    {
                        chainageFrom += childAssetChainageFrom;
                        chainageTo += childAssetChainageFrom;
                    }
                    else if (carriageway == DatabaseValue.Carriageway.Forward)
                    {
                        var chainageValues = await _pointAndChainageService
                            .GetOppositeCarriagewayValues(
                                roadId,
                                DatabaseValue.Carriageway.Forward,
                                point,
                                chainageFrom);

                        if (chainageValues?.Point != null)
                        {
                            carriageway = DatabaseValue.Carriageway.Reverse;
                            chainageFrom = (chainageValues.Chainage ?? 0) + childAssetChainageFrom;

                            if (chainageTo != null)
                            {
                                var chainageToValues = await _pointAndChainageService
                                    .GetOppositeCarriagewayValues(
                                        roadId,
                                        DatabaseValue.Carriageway.Forward,
                                        point,
                                        chainageTo.Value);

                                if (chainageToValues?.Point != null)
                                {
                                    carriageway = DatabaseValue.Carriageway.Reverse;
                                    chainageTo = (chainageToValues.Chainage ?? 0) + childAssetChainageFrom;
                                }
                            }
                        }
                    }

                    break;
            }

            // Looks up the classification on the parent road's own id with the translated
            // carriageway and chainages.
            var classification = await GetClassificationForRoadClass(
                assetType,
                contractId,
                parentRoad._id,
                carriageway,
                chainageFrom,
                chainageTo);

            // This is returned even when the classification is null, so the walk can carry the
            // translated values to the next parent.
            return new LinearParentClassification
            {
                Classification = classification,
                Carriageway = carriageway,
                ChainageFrom = chainageFrom,
                ChainageTo = chainageTo
            };
        }
        #endregion
    }

    /// <summary>
    /// Carries a linear parent's classification together with the carriageway and chainages
    /// translated onto that parent's road.
    /// </summary>
    internal class LinearParentClassification
    {
        public Classification Classification { get; set; }
        public DatabaseValue.Carriageway Carriageway { get; set; }
        public int? ChainageFrom { get; set; }
        public int? ChainageTo { get; set; }
    }
}
