/*
 * Turns a set of optional asset criteria into SQL text for an asset query: join clauses, where
 * fragments and an order-by expression. A caller sets the properties it needs, then calls Joins
 * and Where or WhereAsList, and each where fragment names tables that Joins must have added under
 * matching flags. Two setters keep a private distance-from-location filter in step with the
 * location and distance, whichever is set first, and OrderBy sorts by distance from that same
 * location. LoadFromSettings and LoadAssetTypeFilters fill the stage flags and the per-asset-type
 * selection list from settings and resolved repositories. ShallowClone and DeepClone copy the
 * filter so a copy can be changed without touching the original.
 */
namespace NormeTix.Data.DataServices.Assets
{
    using NormeTix.Data.DataServices.AssetLocationAssets;
    using NormeTix.Data.Repository;
    using NormeTix.Extensions;
    using NormeTix.Models;
    using NormeTix.Services;
    using NormeTix.Settings;
    using static NormeTix.DatabaseValue;
    using MvvmCross;
    using NetTopologySuite.Geometries;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class AssetFilter : IAssetFilter, IDeepClonable
    {
        public List<int> AssetTypeIds { get; set; }

        public List<int> NotAssetTypeIds { get; set; }

        public List<AssetTypeNode> AssetTypeNodes { get; set; }

        public List<AssetTypeNode> AllAssetTypeNodes { get; set; }

        public int? AssetGroupId { get; set; }

        public int? ParentAssetId { get; set; }

        public int? RegionId { get; set; }

        public List<int> ContractIds { get; set; }

        public bool ExcludeExtentsOutsideContract { get; set; }

        public List<int> InAllContractIds { get; set; }

        public int? CouncilId { get; set; }

        public ChainageRange AssetChainageRange { get; set; }

        public List<ChainageRange> AssetChainageRanges { get; set; }

        public bool? AllowNullChainage { get; set; }

        public bool ExcludeZeroQuantity { get; set; }

        public AssetFilterMode AssetFilterMode { get; set; }

        public List<int> AssetHierarchyItemIDs { get; set; }

        public int? AssetHierarchyID { get; set; }

        public List<int> AlwaysIncludeAssetIDs { get; set; }

        public SpatialFilter SpatialFilter { get; set; }

        /// <summary>
        /// Backing value for the radius; with LocationToFilterAndSortBy it decides whether
        /// SpatialFilterForDistanceFrom exists.
        /// </summary>
        private int? _distanceFromFilterLocation;

        public int? DistanceFromFilterLocation 
        {
            get => _distanceFromFilterLocation;
            // Rebuilds or clears the private distance filter on every set, so it needs both a
            // radius and a location. For example, setting 500 while the location is null leaves
            // the filter null; a later location set then builds it with 500.
            set
            {
                _distanceFromFilterLocation = value;
                if (value != null && LocationToFilterAndSortBy != null)
                {
                    SpatialFilterForDistanceFrom = new SpatialFilter(LocationToFilterAndSortBy, (int)value);
                }
                else
                {
                    SpatialFilterForDistanceFrom = null;
                }
            }
        }


        public string DistanceFromName { get; set; }
        /// <summary>
        /// Derived only by the two setters; Joins and WhereAsList read it, but no public member
        /// sets it directly.
        /// </summary>
        private SpatialFilter SpatialFilterForDistanceFrom { get; set; }

        private Geometry _locationToFilterAndSortBy;

        public Geometry LocationToFilterAndSortBy 
        { 
            get => _locationToFilterAndSortBy; 
            // Mirrors the DistanceFromFilterLocation setter, so the two can be set in either
            // order. Setting the location to null also drops the distance filter, while the radius
            // value stays stored.
            set
            {
                _locationToFilterAndSortBy = value;
                if (value != null && DistanceFromFilterLocation is int distance)
                {
                    SpatialFilterForDistanceFrom = new SpatialFilter(value, distance);
                }
                else
                {
                    SpatialFilterForDistanceFrom = null;
                }
            } 
        }

        /// <summary>
        /// When set, WhereAsList keeps only assets whose AssetLocation geometry intersects this
        /// polygon, and Joins adds the AssetLocation join for it.
        /// </summary>
        public Polygon LocationBounds { get; set; }

        public bool? AssetTypeQuickInspectionTypeNotNull { get; set; }

        public bool AssetLocations { get; set; }

        public bool IncludeArchived { get; set; } = true;

        public bool Distinct { get; set; } = true;

        public List<AssetConditionalStyling> ConditionalStyling { get; set; }

        public bool PlannedStage { get; set; }

        public bool ActiveStage { get; set; }

        public bool DisposedStage { get; set; }

        public bool InactiveStage { get; set; }

        public List<int> NotContractIds { get; set; }

        public List<int> NotAssetIds { get; set; }

        public List<AssetTypeForAssetFilter> AssetTypeFilters { get; set; }

        public List<int> NotStages { get; set; }

        public string Barcode { get; set; }

        public List<int> AssetIds { get; set; }

        /// <summary>
        /// Private and filled only through AddLocationChainageRange; unlike AssetChainageRanges it
        /// tests AssetLocation chainages, not the asset's own.
        /// </summary>
        private List<ChainageRange> LocationChainageRanges { get; set; }

        public AssetTypeSpatialType? AssetTypeSpatialType { get; set; }

        public Carriageway? Direction { get; set; }

        public string AssetCodeOrName { get; set; }

        /// <summary>
        /// The distance is set before the location is known here, so the distance filter stays null
        /// until LocationToFilterAndSortBy is also set. When no asset types are passed, existing
        /// type filters are kept and all marked selected, not rebuilt.
        /// </summary>
        public async Task LoadFromSettings(ISettingsService settingsService, List<AssetType> assetTypes)
        {
            DistanceFromFilterLocation = settingsService.AssetDistanceFromMe;
            PlannedStage = settingsService.AssetPlannedStage;
            ActiveStage = settingsService.AssetActiveStage;
            DisposedStage = settingsService.AssetDisposedStage;
            InactiveStage = settingsService.AssetInactiveStage;

            if (!assetTypes.IsNullOrEmpty())
            {
                // Load from assetTypes
                await LoadAssetTypeFilters(assetTypes, settingsService);
            }
            else if (!AssetTypeFilters.IsNullOrEmpty())
            {
                foreach (AssetTypeForAssetFilter filter in AssetTypeFilters)
                {
                    filter.Selected = true;
                }
            }
        }

        /// <summary>
        /// Replaces AssetTypeFilters with one entry per asset type, in input order. Selection takes
        /// the saved setting for that type first, then the selected argument, then true, so with no
        /// settings service and no argument every type starts selected.
        /// </summary>
        public async Task LoadAssetTypeFilters(List<AssetType> assetTypes, ISettingsService? settingService = null, bool? selected = null)
        {
            // Loads all active companies once, so the loop can match each type's company by ID
            // without a query per type.
            var company = await Mvx.IoCProvider.Resolve<IReadableRepositoryAsync<Company>>().WhereAsync(company => company.Status == (int)Status.Active);

            AssetTypeFilters = new List<AssetTypeForAssetFilter>();
            foreach (var assetType in assetTypes)
            {
                var assetFilterAssetType = new AssetTypeForAssetFilter
                {
                    AssetTypeID = assetType._id,
                    AssetTypeName = assetType.Name,
                    Prefix = assetType.Prefix,
                    BackgroundColour = assetType.BackgroundColour,
                    ForegroundColour = assetType.ForegroundColour,
                    Selected = settingService?.GetAssetTypeForAssetFilter(assetType._id)
                          ?? selected
                          ?? true,
                    CompanyName = company.FirstOrDefault(company => company._id == assetType.CompanyID)?.Name,
                };
                AssetTypeFilters.Add(assetFilterAssetType);
            }
        }

        /// <summary>
        /// Default shape: the caller has not joined AssetLocation, needs no parent road join, and
        /// wants Road and ContractRoad joined when contract extents are excluded.
        /// </summary>
        public string Joins()
        {
            return Joins(false, false, true, true);
        }

        /// <summary>
        /// Builds the join text by appending clauses in a fixed order, because later clauses name
        /// aliases added earlier: ContractRoad uses Road, ParentRoad uses ParentAsset, CouncilRoad
        /// uses ParentRoad. The flags must match what the caller's own query already joins, or
        /// tables are joined twice or not at all.
        /// </summary>
        public string Joins(bool joinedToAssetLocation, bool joinToParent, bool joinToRoad, bool joinToContractRoad)
        {
            string joins = " inner join AssetType on Asset.AssetTypeID = AssetType._id";

            // Records whether ParentRoad was added, so the council block does not add the same
            // alias again.
            bool joinedParentToRoad = false;

            if (ExcludeExtentsOutsideContract)
            {
                if (joinToRoad)
                {
                    joins += " left outer join Road on Road.AssetID = Asset._id";
                }

                if (joinToContractRoad)
                {
                    // Refers to Road, so passing joinToContractRoad without joinToRoad needs the
                    // caller to have joined Road itself.
                    joins += $" left outer join ContractRoad on Road._id=ContractRoad.RoadID and ContractRoad.Status={(int)Status.Active}";
                }
            }

            if (RegionId != null)
            {
                joins += $" inner join Contract on ContractAsset.ContractID=Contract._id and Contract.Status={(int)Status.Active}";
            }

            // AssetLocation is a left outer join, so assets without a location row stay in the
            // result unless a where fragment tests AssetLocation columns.
            if ((SpatialFilter != null || LocationToFilterAndSortBy != null || SpatialFilterForDistanceFrom != null || joinToParent) || LocationBounds != null)
            {
                if (!joinedToAssetLocation)
                {
                    joins += " left outer join AssetLocation on AssetLocation.AssetID = Asset._id";
                }
            }

            // Always added, so the ParentAsset alias exists for every query built from these
            // joins.
            joins += " left outer join Asset ParentAsset on Asset.ParentAssetID = ParentAsset._id";

            if ((SpatialFilter != null || LocationToFilterAndSortBy != null) || joinToParent)
            {
                joins += " left outer join Road ParentRoad on ParentRoad.AssetID = ParentAsset._id";
                joinedParentToRoad = true;
            }

            if (CouncilId != null)
            {
                if (!joinedParentToRoad)
                {
                    joins += " left outer join Road ParentRoad on ParentRoad.AssetID = ParentAsset._id ";
                }

                joins += " left outer join CouncilRoad on CouncilRoad.RoadID = ParentRoad._id";
            }

            if (!AssetHierarchyItemIDs.IsNullOrEmpty())
            {
                joins += $" left outer join AssetHierarchyItemAsset on AssetHierarchyItemAsset.AssetID = Asset._id and AssetHierarchyItemAsset.Status={(int)Status.Active}";
            }

            return joins;
        }

        /// <summary>
        /// Concatenates the fragments with nothing between them; each fragment carries its own
        /// leading " and" or " or", so the result has to follow an existing condition in the
        /// caller's where clause.
        /// </summary>
        public string Where(bool allowArchivedContractData = false)
        {
            return string.Join("", WhereAsList(allowArchivedContractData));
        }

        /// <summary>
        /// Adds one fragment per criterion that is set, in a fixed order, and returns an empty list
        /// when none is set. Null or empty lists add nothing, so an empty AssetIds list does not
        /// limit results. Fragments on AssetLocation, Contract, ContractRoad, CouncilRoad or
        /// AssetHierarchyItemAsset rely on Joins having added those tables.
        /// </summary>
        public List<string> WhereAsList(bool allowArchivedContractData = false) 
        {
            var wheres = new List<string>();

            if (AssetTypeIds?.Count > 0)
            {
                wheres.Add($" and Asset.AssetTypeID in ({string.Join(",", AssetTypeIds)})");
            }

            if (NotAssetTypeIds?.Count > 0)
            {
                wheres.Add($" and Asset.AssetTypeID not in ({string.Join(",", NotAssetTypeIds)})");
            }

            if (AssetGroupId != null)
            {
                wheres.Add($" and Asset.AssetGroupID = {AssetGroupId}");
            }

            if (ParentAssetId != null)
            {
                wheres.Add($" and Asset.ParentAssetID = {ParentAssetId}");
            }

            // Distance is given the location column name and returns the SQL test that goes inside
            // the brackets; assets with no stored location never pass.
            if (SpatialFilter?.Geometry != null)
            {
                wheres.Add($" and ((AssetLocation.Location is not null and {SpatialFilter.Distance("AssetLocation.Location")}))");
            }

            if(LocationBounds is not null) 
            {
                // The polygon goes into the SQL as well-known text, and the test keeps assets
                // whose location intersects it.
                wheres.Add($" and ST_Intersects(GeomFromText('{LocationBounds.AsText()}'), AssetLocation.Location) = 1");
            }

            if (SpatialFilterForDistanceFrom?.Geometry != null)
            {
                wheres.Add($" and ((AssetLocation.Location is not null and {SpatialFilterForDistanceFrom.Distance("AssetLocation.Location")}))");
            }

            // Overlap test with the asset's end point, or its start when it has no end: end at or
            // after the minimum and start at or before the maximum. For range 100 to 200, an asset
            // from 150 to 300 passes (300 >= 100, 150 <= 200); one from 250 to 300 fails.
            if (AssetChainageRange?.MinChainage != null)
            {
                wheres.Add($" and ifNull(Asset.ChainageTo, Asset.ChainageFrom) >= {AssetChainageRange?.MinChainage}");

                if (AssetChainageRange?.MaxChainage == null)
                {
                    // With only a minimum, this flag asks for assets that contain that point. For
                    // minimum 100, an asset from 50 to 150 passes and one from 120 to 150 fails on
                    // its start.
                    if (AssetChainageRange?.MinChainageMustOverlapResults == true)
                    {
                        wheres.Add($" and Asset.ChainageFrom <= {AssetChainageRange?.MinChainage}");
                    }
                }
            }
            if (AssetChainageRange?.MaxChainage != null)
            {
                wheres.Add($" and Asset.ChainageFrom <= {AssetChainageRange?.MaxChainage}");
            }
            if (AssetChainageRange?.Carriageway != null)
            {
                wheres.Add($" and {(int)AssetChainageRange?.Carriageway} == Asset.Direction");
            }

            // Each range becomes one bracketed group of anded tests and the groups are ored, so an
            // asset passes when it overlaps any one range. A range with no bounds and no
            // carriageway matches every asset.
            if (!AssetChainageRanges.IsNullOrEmpty())
            {
                // Overlaps one of the ranges
                string orFilter = " and (";
                for (int i = 0; i < AssetChainageRanges.Count; i++)
                {
                    var range = AssetChainageRanges[i];
                    orFilter += "(";
                    var filters = new List<string>();
                    if (range.MinChainage != null)
                    {
                        var gteFilter = $"ifNull(Asset.ChainageTo, Asset.ChainageFrom) >= {range.MinChainage}";
                        // When AllowNullChainage is true, each bound test also lets through assets
                        // with no chainage, so unlocated assets match every range.
                        filters.Add(AllowNullChainage == true ? $"(ifNull(Asset.ChainageTo, Asset.ChainageFrom) is null or {gteFilter})" : gteFilter);

                        if (range.MaxChainage == null && range.MinChainageMustOverlapResults)
                        {
                            var lteFilter = $"Asset.ChainageFrom <= {range.MinChainage}";
                            filters.Add(AllowNullChainage == true ? $"(Asset.ChainageFrom is null or {lteFilter})" : lteFilter);
                        }
                    }

                    if (range.MaxChainage != null)
                    {
                        var lteFilter = $"Asset.ChainageFrom <= {range.MaxChainage}";
                        filters.Add(AllowNullChainage == true ? $"(Asset.ChainageFrom is null or {lteFilter})" : lteFilter);
                    }

                    if (range.Carriageway != null)
                    {
                        filters.Add($"Asset.Direction = {(int)range.Carriageway}");
                    }

                    orFilter += filters.Any() ? string.Join(" and ", filters) : "1 = 1";
                    orFilter += ")";
                    // Adds " or " between groups but not after the last one, so two ranges give "
                    // and ((...) or (...))".
                    if (i < AssetChainageRanges.Count - 1)
                    {
                        orFilter += " or ";
                    }
                }
                orFilter += ")";

                wheres.Add(orFilter);
            }

            if (RegionId != null)
            {
                wheres.Add($" and Contract.RegionID={RegionId}");
            }

            if (!ContractIds.IsNullOrEmpty())
            {
                // Opens an exists subquery whose closing bracket is written by the status fragment
                // below, so the quick inspection test just after also lands inside the subquery.
                wheres.Add($" and exists (select 1 from ContractAsset where AssetID = Asset._id and ContractID in ({string.Join(",", ContractIds)})");

                if (AssetTypeQuickInspectionTypeNotNull == true)
                {
                    wheres.Add($" and ContractAsset.QuickInspectionTypeID is not null and ContractAsset.QuickInspectionTypeID <> 0");
                }

                // Archived contract links count when allowArchivedContractData is true, since only
                // deleted ones are left out; otherwise only active links count.
                wheres.Add(allowArchivedContractData ? $" and ContractAsset.Status<>{(int)Status.Deleted})" : $" and ContractAsset.Status={(int)Status.Active})");

                if (ExcludeExtentsOutsideContract)
                {
                    // Assets with no ContractRoad row pass, so the contract limit only cuts assets
                    // that are linked to a road in some other contract.
                    wheres.Add($" and (ContractRoad._id is null or ContractRoad.ContractID in ({string.Join(",", ContractIds)}))");
                }
            }

            if (!NotContractIds.IsNullOrEmpty())
            {
                wheres.Add($" and ContractAsset.ContractID not in ({string.Join(",", NotContractIds)})");

                if (ExcludeExtentsOutsideContract)
                {
                    wheres.Add($" and (ContractRoad._id is null or ContractRoad.ContractID not in ({string.Join(",", NotContractIds)}))");
                }
            }

            if (!InAllContractIds.IsNullOrEmpty())
            {
                // One exists test per contract, anded together, so the asset needs an active link
                // to every listed contract. For [3, 7], an asset linked only to 3 fails.
                foreach (var contractID in InAllContractIds)
                {
                    wheres.Add($" and exists (select 1 from ContractAsset ca where Asset._id = ca.AssetID and ca.Status = {(int)Status.Active} and ca.ContractID = {contractID})");
                }
            }

            if (CouncilId != null)
            {
                // Tests the council through the parent's road, joined by Joins as ParentRoad and
                // CouncilRoad.
                wheres.Add($" and CouncilRoad.CouncilID={CouncilId}");
            }

            if (AssetFilterMode == AssetFilterMode.AssetTypes && AssetTypeNodes.IsNullOrEmpty() == false)
            {
                // Node values are quoted but not escaped, so each node's text becomes a string
                // literal as it stands. Each node also matches the path an asset with no parent and
                // no class is saved with, its type ID alone.
                wheres.Add($" and Asset.HierarchyPath in ({string.Join(",", AssetTypeNodes.Select(node => $"'{node}','{node.AssetTypeId}'"))})");
            }

            if (AssetTypeQuickInspectionTypeNotNull == true)
            {
                wheres.Add($" and ContractAsset.QuickInspectionTypeID is not null and ContractAsset.QuickInspectionTypeID <> 0");
            }

            if (!AssetIds.IsNullOrEmpty())
            {
                wheres.Add($" and Asset._id in ({string.Join(",", AssetIds)})");
            }

            if (!NotAssetIds.IsNullOrEmpty())
            {
                wheres.Add($" and Asset._id not in ({string.Join(",", NotAssetIds)})");
            }

            if (Direction != null)
            {
                // Assets with no location carriageway still pass the direction test.
                wheres.Add($" and (AssetLocation.Carriageway is null or AssetLocation.Carriageway = {(int)(Carriageway)Direction})");
            }

            if (!string.IsNullOrWhiteSpace(AssetCodeOrName))
            {
                // Matches the text anywhere in either the code or the name.
                wheres.Add($" and (Asset.Code like '%{AssetCodeOrName.ForSql()}%' or Asset.Name like '%{AssetCodeOrName.ForSql()}%') ");
            }

            // Same ored-group pattern as AssetChainageRanges, but it compares AssetLocation
            // chainages directly, with no null fallback and no AllowNullChainage case.
            if (LocationChainageRanges is not null && !LocationChainageRanges.IsNullOrEmpty()) 
            {
                string orFilter = " and (";
                var ranges = new List<string>();
                foreach (var range in LocationChainageRanges)
                {
                    var allFilters = new List<string>();
                    if (range.MinChainage != null)
                    {
                        var gteFilter = $"AssetLocation.ChainageTo >= {range.MinChainage}";
                        allFilters.Add(gteFilter);
                    }

                    if (range.MaxChainage != null)
                    {
                        var lteFilter = $"AssetLocation.ChainageFrom <= {range.MaxChainage}";
                        allFilters.Add(lteFilter);
                    }

                    if (range.Carriageway != null)
                    {
                        allFilters.Add($"{(int)range.Carriageway} == AssetLocation.Carriageway");
                    }

                    string range1 = string.Join(" and ", allFilters);
                    ranges.Add($"({range1})");
                }

                orFilter += string.Join(" or ", ranges);

                orFilter += ")";
                wheres.Add(orFilter);
            }

            if (AssetTypeSpatialType != null)
            {
                wheres.Add($" and AssetType.SpatialType={(int)AssetTypeSpatialType}");
            }

            if (!NotStages.IsNullOrEmpty())
            {
                // Assets with no stage are kept when stages are excluded.
                wheres.Add($" and (Asset.Stage is null or Asset.Stage not in ({string.Join(",", NotStages)}))");
            }

            if (!string.IsNullOrWhiteSpace(Barcode))
            {
                // Doubles single quotes so the barcode stays one SQL string literal.
                wheres.Add($" and Asset.Barcode = '{Barcode.Replace("'", "''")}'");
            }

            if (ExcludeZeroQuantity == true)
            {
                // Assets with no quantity are kept; only zero or negative quantities are dropped.
                wheres.Add($" and (Asset.Quantity is null or Asset.Quantity > 0)");
            }

            // Only applies in hierarchy mode, and relies on the AssetHierarchyItemAsset join that
            // Joins adds whenever hierarchy item IDs are set.
            if (AssetFilterMode == AssetFilterMode.AssetHierarchies && !AssetHierarchyItemIDs.IsNullOrEmpty())
            {
                wheres.Add($" and AssetHierarchyItemAsset.AssetHierarchyItemID in ({string.Join(",", AssetHierarchyItemIDs)})");
            }

            if (!AlwaysIncludeAssetIDs.IsNullOrEmpty())
            {
                // Added last and joined with " or " instead of " and ", so these IDs are offered
                // as an alternative to the conditions before it.
                wheres.Add($" or Asset._id in ({string.Join(",", AlwaysIncludeAssetIDs)})");
            }

            return wheres;
        }

        /// <summary>
        /// Without a location, sorts by code then name; with one, returns a distance expression on
        /// AssetLocation.Location, which Joins adds because the location is set.
        /// </summary>
        public string OrderBy()
        {
            if (LocationToFilterAndSortBy is null) 
            {
                return "Asset.Code, Asset.Name";
            }

            return SpatialQueryUtility.Distance("AssetLocation.Location", LocationToFilterAndSortBy);
        }

        /// <summary>
        /// Creates the list on first use, so ranges add up over calls and are never cleared here.
        /// </summary>
        public void AddLocationChainageRange(ChainageRange chainageRange) 
        {
            if (LocationChainageRanges is null) 
            {
                LocationChainageRanges = new List<ChainageRange>();
            }
            LocationChainageRanges.Add(chainageRange);
        }
        /// <summary>
        /// MemberwiseClone shares every list and object with the original, including the private
        /// distance filter and location ranges, so changing a list in one copy changes the other.
        /// </summary>
        public IDeepClonable ShallowClone()
        {
            return this.MemberwiseClone() as AssetFilter;
        }

        /// <summary>
        /// Hands the clone service getters and setters for the chainage range and spatial filter
        /// objects, and one action for each of the four lists named here, private
        /// LocationChainageRanges included.
        /// </summary>
        public IDeepClonable DeepClone()
        {
            var cloneService = Mvx.IoCProvider.Resolve<ICloneService>();

            var clone = cloneService.DeepClone<AssetFilter>(this, new List<PropertyGetAndSet>
            {
                new PropertyGetAndSet(() => AssetChainageRange, range => AssetChainageRange = range as ChainageRange),
                new PropertyGetAndSet(() => this.SpatialFilter, spatialFilter => this.SpatialFilter = spatialFilter as SpatialFilter)
            }, new List<Action>
            {
                () => cloneService.CloneListItems<AssetTypeNode>(new ListPropertyGetAndSet<AssetTypeNode>(() => new List<AssetTypeNode>(), () => AssetTypeNodes, (nodes) => AssetTypeNodes = nodes)),
                () => cloneService.CloneListItems<ChainageRange>(new ListPropertyGetAndSet<ChainageRange>(() => new List<ChainageRange> { }, () => AssetChainageRanges, (ranges) => AssetChainageRanges = ranges)),
                () => cloneService.CloneListItems<AssetTypeForAssetFilter>(new ListPropertyGetAndSet<AssetTypeForAssetFilter>(() => new List<AssetTypeForAssetFilter> { }, () => AssetTypeFilters, (nodes) => AssetTypeFilters = nodes)),
                () => cloneService.CloneListItems<ChainageRange>(new ListPropertyGetAndSet<ChainageRange>(() => new List<ChainageRange> { }, () => LocationChainageRanges, (nodes) => LocationChainageRanges = nodes))
            });

            return clone;
        }
    }
}
