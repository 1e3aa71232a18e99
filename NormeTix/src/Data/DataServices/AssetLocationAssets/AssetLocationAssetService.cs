/*
 * Reads asset location rows by composing raw SQL from an IAssetFilter and running it through the
 * asset location repository. GetAssetLocationsFromContractRoads builds an inner per-asset query
 * and wraps it in an outer query that joins contract roads and a grouped location subquery. It
 * also adds two computed colour columns whose CASE expressions come from
 * GetConditionalColourForType, which sends each styling rule to a per-field-type builder that
 * returns one WHEN branch or null. GetAssetLocationsFromContractRoadsCount counts distinct assets
 * over a similar join set, and GetAssetLocations returns ungrouped per-location rows. Each public
 * method replaces a null filter with a new AssetFilter, logs any exception and returns null or
 * zero instead of rethrowing.
 */
using NormeTix.Data.DataServices.Assets;
using NormeTix.Data.Repository;
using NormeTix.Data.DataServices.Settings;
using NormeTix.Extensions;
using NormeTix.Models;
using NormeTix.Models.Composite;
using NormeTix.Services;
using static NormeTix.DatabaseValue;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace NormeTix.Data.DataServices.AssetLocationAssets
{
    /// <summary>
    /// Holds no state between calls beyond the injected services, so each query is built from
    /// scratch out of the filter it is given.
    /// </summary>
    public class AssetLocationAssetService : IAssetLocationAssetService
    {
        /// <summary>
        /// Runs the composed SQL and maps the selected column aliases onto AssetLocationAsset
        /// properties, so aliases in the SELECT lists must keep matching those property names.
        /// </summary>
        readonly IReadableRepositoryAsync<AssetLocationAsset> _repository;
        /// <summary>
        /// Looked up once per contract-road query to resolve the AssetDefinitionID of each
        /// conditional styling rule into a field name and field type.
        /// </summary>
        readonly IReadableRepositoryAsync<AssetDefinition> _assetDefinitionRepository;
        readonly ILogService _logService;
        /// <summary>
        /// Supplies the "Default Contract" setting that decides which contract's styling rules are
        /// tried first.
        /// </summary>
        readonly IDbSettingService _dbSettingService;

        public AssetLocationAssetService(IReadableRepositoryAsync<AssetLocationAsset> repositoryAsync, IReadableRepositoryAsync<AssetDefinition> assetDefinitionRepository, ILogService logService, IDbSettingService dbSettingService)
        {
            _repository = repositoryAsync;
            _assetDefinitionRepository = assetDefinitionRepository;
            _logService = logService;
            _dbSettingService = dbSettingService;
        }

        /// <summary>
        /// Returns the text unchanged when it parses as an invariant-culture floating number,
        /// otherwise the literal NULL. The original string is inserted, not the parsed value. For
        /// example "12.5" stays "12.5", while "12,5" or a null value becomes NULL. A comparison
        /// against NULL yields NULL in SQL, so that WHEN branch never matches.
        /// </summary>
        static string ForSqlNumber(string value)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? value : "NULL";
        }

        /// <summary>
        /// Wraps a comparison fragment into one CASE branch that fires only when the field matches,
        /// the asset type is the rule's type and the asset belongs to the rule's contract. The
        /// names Asset, AssetType, Classification and ContractAsset refer to tables joined in the
        /// grouped location subquery where these CASE expressions are placed.
        /// </summary>
        string GetWhenClause(AssetConditionalStyling conditionalStyling, AssetDefinition assetDefinition, string clause, ColourType colourType)
        {
            // A ClassificationID field is read from the classification resolved through the road
            // class first, then from the contract asset, then from the asset. Any other field is
            // read directly as a column of Asset named by FieldName.
            string column = assetDefinition.FieldName == "ClassificationID" ? $"ifNull(Classification._id, ifNull(ContractAsset.ClassificationID, Asset.ClassificationID))" : "Asset." + assetDefinition.FieldName;
            // A null colour interpolates as nothing, so the branch then yields an empty quoted
            // string.
            string colour = colourType == ColourType.Foreground ? conditionalStyling.ForegroundColour : conditionalStyling.BackgroundColour;
            // The parentheses around the column test keep an OR inside the clause, such as the one
            // from "Is null", from escaping the AND conditions. For example, FieldName Height with
            // clause "> 3", type 5 and contract 2 gives WHEN (Asset.Height > 3) AND AssetType._id
            // = 5 AND EXISTS (... ContractID = 2) THEN followed by the quoted colour.
            return $"WHEN ({column} {clause}) AND AssetType._id = {conditionalStyling.AssetTypeID} AND EXISTS (SELECT 1 FROM ContractAsset WHERE ContractAsset.AssetID = Asset._id AND ContractAsset.ContractID = {conditionalStyling.ContractID}) THEN '{colour?.ForSql()}'";
        }

        /// <summary>
        /// Maps a string rule onto SQL comparison text. "Starts with", "Ends with" and "Contains"
        /// build LIKE patterns, so Value1 AB with "Starts with" gives like 'AB%'. An unknown
        /// operator returns null, and the caller then drops the rule.
        /// </summary>
        string GetConditionalSubclauseForString(AssetConditionalStyling conditionalStyling, AssetDefinition assetDefinition, ColourType colourType)
        {
            // Must match the expression GetWhenClause uses, because the two null tests embed the
            // column a second time inside the clause itself.
            string column = assetDefinition.FieldName == "ClassificationID" ? $"ifNull(Classification._id, ifNull(ContractAsset.ClassificationID, Asset.ClassificationID))" : "Asset." + assetDefinition.FieldName;

            string clause = conditionalStyling.Operator switch
            {
                "Is equal to" => "= '" + conditionalStyling.Value1.ForSql() + "'",
                "Is not equal to" => "<> '" + conditionalStyling.Value1.ForSql() + "'",
                "Is null" => "is null or trim(" + column.ForSql() + ", ' ') = ''",
                "Is not null" => "is not null and trim(" + column.ForSql() + ", ' ') <> ''",
                "Starts with" => "like '" + conditionalStyling.Value1.ForSql() + "%'",
                "Ends with" => "like '%" + conditionalStyling.Value1.ForSql() + "'",
                "Contains" => "like '%" + conditionalStyling.Value1.ForSql() + "%'",
                "Does not contain" => "not like '%" + conditionalStyling.Value1.ForSql() + "%'",
                _ => string.Empty,
            };

            // An empty clause means the operator was not recognised for this field type.
            if (!string.IsNullOrWhiteSpace(clause))
            {
                return GetWhenClause(conditionalStyling, assetDefinition, clause, colourType);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Value1 turns into 1 only when it is exactly the lowercase text "true". "True", "1", null
        /// or anything else becomes 0, so "Is equal to" with "True" tests for 0.
        /// </summary>
        string GetConditionalSubclauseForBit(AssetConditionalStyling conditionalStyling, AssetDefinition assetDefinition, ColourType colourType)
        {
            string clause = conditionalStyling.Operator switch
            {
                "Is equal to" => $"= {(conditionalStyling.Value1 == "true" ? 1 : 0)}",
                "Is not equal to" => $"<> {(conditionalStyling.Value1 == "true" ? 1 : 0)}",
                "Is null" => "is null",
                "Is not null" => "is not null",
                _ => string.Empty,
            };

            if (!string.IsNullOrWhiteSpace(clause))
            {
                return GetWhenClause(conditionalStyling, assetDefinition, clause, colourType);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Also serves single-select drop-down fields, whose stored values are compared
        /// numerically. For example, "Between" with Value1 10 and Value2 20 gives between 10 and
        /// 20. An unparsable bound becomes NULL, and the branch then cannot match.
        /// </summary>
        string GetConditionalSubclauseForNumber(AssetConditionalStyling conditionalStyling, AssetDefinition assetDefinition, ColourType colourType)
        {
            string clause = conditionalStyling.Operator switch
            {
                "Is equal to" => "= " + ForSqlNumber(conditionalStyling.Value1),
                "Is not equal to" => "<> " + ForSqlNumber(conditionalStyling.Value1),
                "Is null" => "is null",
                "Is not null" => "is not null",
                "Is greater than" => "> " + ForSqlNumber(conditionalStyling.Value1),
                "Is greater than or equal to" => ">= " + ForSqlNumber(conditionalStyling.Value1),
                "Is less than" => "< " + ForSqlNumber(conditionalStyling.Value1),
                "Is less than or equal to" => "<= " + ForSqlNumber(conditionalStyling.Value1),
                "Between" => "between " + ForSqlNumber(conditionalStyling.Value1) + " and " + ForSqlNumber(conditionalStyling.Value2),
                _ => string.Empty,
            };

            if (!string.IsNullOrWhiteSpace(clause))
            {
                return GetWhenClause(conditionalStyling, assetDefinition, clause, colourType);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Date values are inserted as quoted text, so comparisons follow the database's comparison
        /// of the stored representation with that text. A null Value1 becomes an empty quoted
        /// string through the null-conditional call.
        /// </summary>
        string GetConditionalSubclauseForDate(AssetConditionalStyling conditionalStyling, AssetDefinition assetDefinition, ColourType colourType)
        {
            string clause = conditionalStyling.Operator switch
            {
                "Is equal to" => "= '" + conditionalStyling.Value1?.ForSql() + "'",
                "Is not equal to" => "<> '" + conditionalStyling.Value1?.ForSql() + "'",
                "Is null" => "is null",
                "Is not null" => "is not null",
                "Is greater than" => "> '" + conditionalStyling.Value1?.ForSql() + "'",
                "Is greater than or equal to" => ">= '" + conditionalStyling.Value1?.ForSql() + "'",
                "Is less than" => "< '" + conditionalStyling.Value1?.ForSql() + "'",
                "Is less than or equal to" => "<= '" + conditionalStyling.Value1?.ForSql() + "'",
                "Between" => "between '" + conditionalStyling.Value1?.ForSql() + "' and '" + conditionalStyling.Value2?.ForSql() + "'",
                _ => string.Empty,
            };

            if (!string.IsNullOrWhiteSpace(clause))
            {
                return GetWhenClause(conditionalStyling, assetDefinition, clause, colourType);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reference-item fields have no single column, so this builder writes its own WHEN text
        /// instead of calling GetWhenClause. Every test looks only at the asset's active
        /// AssetReferenceItem rows.
        /// </summary>
        string GetConditionalSubclauseForMultiselect(AssetConditionalStyling conditionalStyling, ColourType colourType)
        {
            // Splits Value1 on commas, keeps the entries that parse as integers and sorts them
            // ascending. For example "7,3,x" gives [3, 7]. int.TryParse accepts surrounding
            // whitespace, so "3, 7" keeps both ids, and duplicate ids are kept.
            List<int?> ids = (conditionalStyling.Value1 ?? string.Empty).Split(',').ToList().ConvertAll(idString => int.TryParse(idString, out var id) ? (int?)id : null).Where(id => id.HasValue).OrderBy(id => id).ToList();

            // Generate the whenClause for the query
            List<string> whereClauses = new List<string>();
            List<string> notWhereClauses = new List<string>();
            foreach (int? id in ids)
            {
                // Each id gets a membership test and its negation. "Contains" ORs the membership
                // tests (any listed id present), and "Does not contain" ANDs the negations (none
                // present).
                whereClauses.Add($"{id} in (select ReferenceItemID from AssetReferenceItem where AssetReferenceItem.AssetID = Asset._id and Status = {(int)Status.Active})");
                notWhereClauses.Add($"{id} not in (select ReferenceItemID from AssetReferenceItem where AssetReferenceItem.AssetID = Asset._id and Status = {(int)Status.Active})");
            }

            // For "Is equal to" and "Is not equal to", the asset's active ids are read in
            // ascending order, joined with commas and compared as text with the sorted input. For
            // example, items 7 and 3 against input "7,3" compare '3,7' with '3,7'. Sorting on both
            // sides is what lets the input order not matter.
            string clause = conditionalStyling.Operator switch
            {
                "Is equal to" => $@"(select group_concat(ReferenceItemID) from (select ReferenceItemID
                                     from AssetReferenceItem
                                     where AssetReferenceItem.AssetID = Asset._id
                                     and Status = {(int)Status.Active}
                                     order by ReferenceItemID asc)) = '{string.Join(",", ids)}'",
                "Is not equal to" => $@"(select group_concat(ReferenceItemID) from (select ReferenceItemID
                                     from AssetReferenceItem
                                     where AssetReferenceItem.AssetID = Asset._id
                                     and Status = {(int)Status.Active}
                                     order by ReferenceItemID asc)) <> '{string.Join(",", ids)}'",
                "Is null" => $"not exists (select 1 from AssetReferenceItem where AssetReferenceItem.AssetID = Asset._id and Status = {(int)Status.Active})",
                "Is not null" => $"exists (select 1 from AssetReferenceItem where AssetReferenceItem.AssetID = Asset._id and Status = {(int)Status.Active})",
                "Contains" when whereClauses.Count > 0 => "(" + string.Join(" OR ", whereClauses) + ")",
                "Does not contain" when notWhereClauses.Count > 0 => "(" + string.Join(" AND ", notWhereClauses) + ")",
                _ => string.Empty,
            };

            if (!string.IsNullOrWhiteSpace(clause))
            {
                string colour = colourType == ColourType.Foreground ? conditionalStyling.ForegroundColour : conditionalStyling.BackgroundColour;
                // Same branch shape as GetWhenClause, but the clause is already a complete
                // condition. The OR form is parenthesised where it is built, so the trailing ANDs
                // apply to the whole test.
                return $"WHEN {clause} AND AssetType._id = {conditionalStyling.AssetTypeID} AND EXISTS (SELECT 1 FROM ContractAsset WHERE ContractAsset.AssetID = Asset._id AND ContractAsset.ContractID = {conditionalStyling.ContractID}) THEN '{colour?.ForSql()}'";
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns one row per asset and contract road. The rows carry chainage and geometry taken
        /// from the contract road's forward or reverse columns when the road is not covered
        /// entirely, and otherwise from the asset's grouped locations. Each row also has
        /// conditional colours. It returns null when anything throws.
        /// </summary>
        public async Task<List<AssetLocationAsset>> GetAssetLocationsFromContractRoads(IAssetFilter filter)
        {
            try
            {
                if (filter == null)
                {
                    filter = new AssetFilter();
                }

                string columns = @"Asset.UniqueID as AssetUniqueId, Asset._id as AssetID, Asset.Code as AssetCode, Asset.Name as AssetName, Asset.ConstructionDate,
                                   AssetType._id as AssetTypeID, AssetType.Name as AssetTypeName, AssetType.SpatialType as AssetTypeSpatialType, AssetType.Prefix as AssetTypePrefix, 
                                   AssetType.ForegroundColour as AssetTypeForegroundColour, AssetType.BackgroundColour as AssetTypeBackgroundColour, AssetType.AllowJobs as AssetTypeAllowJobs, AssetType.AllowInspections as AssetTypeAllowInspections, 
                                   PerDirection.Carriageway as PerDirectionCarriageway,
                                   ParentAsset._id as ParentAssetID, ParentAsset.Code as ParentAssetCode, ParentAsset.Name as ParentAssetName, ParentAsset.AssetTypeID as ParentAssetTypeID, Road._id as RoadId, AssetType.CompanyID as AssetTypeCompanyID, ContractAsset.ContractID as ContractAssetContractID ";

                // DISTINCT is added only when one of these filter options is set; otherwise rows
                // are returned as the joins produce them.
                string distinct = filter.LocationToFilterAndSortBy != null || filter.SpatialFilter != null || filter.NotContractIds.IsNullOrEmpty() == false || filter.ContractIds.IsNullOrEmpty() == false || filter.AssetTypeQuickInspectionTypeNotNull == true || filter.RegionId != null || filter.CouncilId != null ? "distinct " : string.Empty;
                // The cross join below repeats every asset for carriageway 0 and 1. The grouped
                // join later keeps locations whose carriageway matches that value or is null.
                string sql = "select " + distinct + columns + @" from Asset ";

                List<string> wheres = filter.WhereAsList(false);
                // Fragments are joined with an empty separator, so each fragment has to carry its
                // own leading connective. Fragments mentioning ContractRoad are kept out of the
                // inner query, which does not join ContractRoad itself.
                string whereClause = String.Join("", wheres.Where((w => !w.Contains("ContractRoad"))));
                // These fragments are appended at the end of the outer query, placeholder {8},
                // directly after the grouped join's ON condition, where ContractRoad is joined.
                string contractRoadWhereClause = String.Join("", wheres.Where((w => w.Contains("ContractRoad"))));
                string selectClausePtOne = sql + $@" inner join ContractAsset on ContractAsset.AssetID=Asset._id and Asset.Status={(int)Status.Active}
                                    left outer join Road on Road.AssetID = Asset._id 
                                    cross join (select 0 AS Carriageway union all select 1) AS PerDirection
                                    {filter.Joins(false, true, false, false)} 
                                    where Asset.Status={(int)Status.Active}
                                    {whereClause}";
                // A missing setting leaves this null. The ordering in GetConditionalColourForType
                // then treats it as 0.
                int? defaultContractID = await _dbSettingService.GetIntValue("Default Contract");

                var assetDefinitionIDs = filter.ConditionalStyling.ConvertAll(cs => cs.AssetDefinitionID);
                // Only active definitions that belong to no company or to App.CompanyID are
                // loaded. A rule whose definition is filtered out here produces no branch.
                var assetDefinitions = await _assetDefinitionRepository.WhereAsync(ad => assetDefinitionIDs.Contains(ad._id) && (ad.FieldCompanyID == null || ad.FieldCompanyID == App.CompanyID) && ad.Status == (int)Status.Active);
                string queryBackgroundColour = GetConditionalColourForType(filter, assetDefinitions, ColourType.Background, defaultContractID);
                string queryForegroundColour = GetConditionalColourForType(filter, assetDefinitions, ColourType.Foreground, defaultContractID);

                // Placeholders: {0} is the inner asset query, {2} and {3} are the background and
                // foreground CASE columns, {8} holds the ContractRoad filter fragments, and the
                // rest are the active status value. The CASE columns sit inside the grouped
                // subquery because that is where Asset, AssetType, ContractAsset and
                // Classification are joined. The grouping is per asset, contract and carriageway,
                // so chainage there spans the minimum start to the maximum end. LocationWkb is
                // filled only for spatial types other than 1.
                string sqlAssetsFromContractRoads = string.Format(@"select AssetDetail.AssetUniqueId, AssetDetail.AssetID, AssetDetail.AssetCode, AssetDetail.AssetName, AssetDetail.ConstructionDate, AssetDetail.AssetTypeID, AssetDetail.AssetTypeName, AssetDetail.AssetTypeSpatialType, AssetDetail.AssetTypePrefix,
                            AssetDetail.AssetTypeForegroundColour, AssetDetail.AssetTypeBackgroundColour, AssetDetail.AssetTypeAllowJobs, AssetDetail.AssetTypeAllowInspections, AssetDetail.ParentAssetID, AssetDetail.ParentAssetCode, AssetDetail.ParentAssetName, AssetDetail.ParentAssetTypeID,
                            AssetDetail.RoadId, AssetDetail.AssetTypeCompanyID, GroupedAssetLocation.Carriageway as AssetLocationCarriageway,
                            CASE ContractRoad.EntireRoad WHEN 0 THEN (CASE PerDirectionCarriageway WHEN 0 THEN ChainageFromForward ELSE ChainageToReverse END) ELSE GroupedAssetLocation.ChainageFrom END as AssetLocationChainageFrom,
                            CASE ContractRoad.EntireRoad WHEN 0 THEN (CASE PerDirectionCarriageway WHEN 0 THEN ChainageToForward ELSE ChainageFromReverse END) ELSE GroupedAssetLocation.ChainageTo END as AssetLocationChainageTo,
                            CASE ContractRoad.EntireRoad WHEN 0 THEN (CASE PerDirectionCarriageway WHEN 0 THEN AsBinary(ForwardLocation) ELSE AsBinary(ReverseLocation) END) ELSE GroupedAssetLocation.LocationWkb END as LocationWkb,
                            AssetDetail.ContractAssetContractID, ContractRoad._id as ContractRoadId, ConditionalBackgroundColour, ConditionalForegroundColour
                            from ({0}) AssetDetail
                            left outer join ContractRoad on AssetDetail.RoadID=ContractRoad.RoadID and ContractRoad.Status={1}
                            inner join (select Min(AssetLocation.ChainageFrom) ChainageFrom, Max(AssetLocation.ChainageTo) ChainageTo,
                                                CASE WHEN AssetType.SpatialType <> 1 THEN AsBinary(Min(Location)) ELSE null END as LocationWkb, Asset._id as AssetID, AssetLocation.Carriageway,
                                                ContractAsset.ContractID,
                                                {2},
                                                {3}
                                                From AssetLocation 
                                                inner join Asset on AssetLocation.AssetID = Asset._id 
                                                inner join AssetType on Asset.AssetTypeID = AssetType._id
                                                inner join ContractAsset on ContractAsset.AssetID = Asset._id
                                                left outer join Road on Road.AssetID = Asset._id and Road.Status = {4}
                                                left outer join ContractRoad on ContractRoad.RoadID = Road._id and ContractRoad.Status = {5} and ContractRoad.ContractID = ContractAsset.ContractID
                                                left outer join Classification on Classification._id =
                                                (
                                                    select Classification._id
                                                    from RoadClass 
                                                    inner join Classification on Classification.RoadClass=RoadClass.Category and Classification.Status={6} and Classification.CompanyID = AssetType.CompanyID
                                                    where RoadClass.RoadID = ContractRoad.RoadID 
                                                    and (RoadClass.ContractID is null or RoadClass.ContractID = ContractRoad.ContractID)
                                                    and RoadClass.Status = {7}
                                                    order by Classification.SortOrder limit 1                                                    
                                                )
                                                GROUP BY Asset._id, ContractAsset.ContractID, AssetLocation.Carriageway) GroupedAssetLocation on GroupedAssetLocation.AssetID = AssetDetail.AssetID and (GroupedAssetLocation.Carriageway is null or GroupedAssetLocation.Carriageway=AssetDetail.PerDirectionCarriageway)
                                                                  and GroupedAssetLocation.ContractID=ContractAssetContractID
                            {8}",
                            selectClausePtOne, (int)Status.Active, queryBackgroundColour, queryForegroundColour, (int)Status.Active, (int)Status.Active,
                            (int)Status.Active, (int)Status.Active, contractRoadWhereClause);

                // Execute sql statement to get asset locations from contract roads
                List<AssetLocationAsset> results = await _repository.ExecuteQuery(sqlAssetsFromContractRoads);
                // The comparer ignores carriageway, chainage and colours, so rows that differ only
                // in those collapse to the first one returned.
                return results.Distinct(new AssetLocationAssetBasicComparer()).ToList();
            }
            catch (Exception ex)
            {
                // Callers receive null rather than an empty list on failure and must check for it.
                await _logService.AddLog(LogLevel.Critical, "AssetLocationAssetService", "Unable to get asset locations", ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the full column expression, either a CASE over every usable rule or NULL, aliased
        /// as ConditionalForegroundColour or ConditionalBackgroundColour. Both calls share the same
        /// rules and ordering and differ only in which colour each branch returns.
        /// </summary>
        string GetConditionalColourForType(IAssetFilter filter, List<AssetDefinition> assetDefinitions, ColourType colourType, int? defaultContractID)
        {
            List<string> whenClause = new List<string>();

            // CASE returns the first matching WHEN, so this order decides which rule wins.
            // Default-contract rules come first, then higher ContractID, then ascending SortOrder.
            // For example, with default 2, rules (3, sort 1), (2, sort 5) and (2, sort 1) are
            // ordered (2,1), (2,5), (3,1).
            foreach (var conditionalStyling in filter.ConditionalStyling.OrderByDescending(cs => cs.ContractID == defaultContractID.GetValueOrDefault()).ThenByDescending(cs => cs.ContractID).ThenBy(cs => cs.SortOrder))
            {
                string colour = null;
                var assetDefinition = assetDefinitions.Find(ad => ad._id == conditionalStyling.AssetDefinitionID);
                if (assetDefinition != null)
                {
                    // Field types not listed here leave colour null, so those rules are skipped.
                    switch ((DatabaseValue.DefinitionFieldType)assetDefinition.FieldType)
                    {
                        case DatabaseValue.DefinitionFieldType.String:
                            colour = GetConditionalSubclauseForString(conditionalStyling, assetDefinition, colourType);
                            break;
                        case DatabaseValue.DefinitionFieldType.Number:
                        case DatabaseValue.DefinitionFieldType.SingleSelectDropDown:
                            colour = GetConditionalSubclauseForNumber(conditionalStyling, assetDefinition, colourType);
                            break;
                        case DatabaseValue.DefinitionFieldType.Bit:
                            colour = GetConditionalSubclauseForBit(conditionalStyling, assetDefinition, colourType);
                            break;
                        case DatabaseValue.DefinitionFieldType.Datetime:
                            colour = GetConditionalSubclauseForDate(conditionalStyling, assetDefinition, colourType);
                            break;
                        case DatabaseValue.DefinitionFieldType.MultiSelectDropDown:
                            colour = GetConditionalSubclauseForMultiselect(conditionalStyling, colourType);
                            break;
                    }

                    if (!string.IsNullOrWhiteSpace(colour))
                    {
                        whenClause.Add(colour);
                    }
                }
            }

            string conditionalColour = colourType == ColourType.Foreground ? "ConditionalForegroundColour" : "ConditionalBackgroundColour";
            // With no usable rules the column is still emitted as NULL, because the outer query
            // selects ConditionalBackgroundColour and ConditionalForegroundColour by name.
            string clause = $"NULL as {conditionalColour}";
            if (whenClause.Count > 0)
            {
                // For example, two branches give CASE WHEN ... THEN 'a' WHEN ... THEN 'b' ELSE
                // NULL END as ConditionalBackgroundColour.
                clause = $"CASE {String.Join(" ", whenClause)} ELSE NULL END as {conditionalColour}";
            }

            return clause;
        }

        /// <summary>
        /// Counts distinct active assets rather than result rows, so it can differ from the length
        /// of GetAssetLocationsFromContractRoads. That list has one row per contract road and
        /// direction after deduplication. All filter conditions go into one WHERE here, because
        /// ContractRoad is joined in the same query.
        /// </summary>
        public async Task<int> GetAssetLocationsFromContractRoadsCount(IAssetFilter filter)
        {
            try
            {
                if (filter == null)
                {
                    filter = new AssetFilter();
                }

                // Select asset details
                string selectClause = "select count(distinct Asset._id) from Asset ";
                filter.WhereAsList(false);
                selectClause += $@" inner join ContractAsset on ContractAsset.AssetID=Asset._id and Asset.Status={(int)Status.Active}
                                    left outer join Road on Road.AssetID = Asset._id 
                                    cross join (select 0 AS Carriageway union all select 1) AS PerDirection
                                    {filter.Joins(false, true, false, false)}
                                    left outer join ContractRoad on Road._id=ContractRoad.RoadID and ContractRoad.Status={(int)Status.Active}
                                    where Asset.Status={(int)Status.Active} {filter.Where(false)}";

                // Execute sql statement to get asset locations from contract roads
                return await _repository.ScalarAsync<int>(selectClause);
            }
            catch (Exception ex)
            {
                await _logService.AddLog(LogLevel.Critical, "AssetLocationAssetService", "Unable to get asset locations count", ex);
                // Failure returns 0, which callers cannot tell apart from a filter that matches
                // nothing.
                return 0;
            }
        }

        /// <summary>
        /// Returns one row per active AssetLocation of each active asset, with the location's own
        /// chainage and geometry. It applies no contract-road substitution and no conditional
        /// colours, does no deduplication, and sorts by filter.OrderBy().
        /// </summary>
        public async Task<List<AssetLocationAsset>> GetAssetLocations(IAssetFilter filter)
        {
            try
            {
                if (filter == null)
                {
                    filter = new AssetFilter();
                }

                // Select asset details
                string selectClause = @"Asset.UniqueID as AssetUniqueId, Asset._id as AssetID, Asset.Code as AssetCode, Asset.Name as AssetName, Asset.ConstructionDate,
                                AssetType._id as AssetTypeID, AssetType.Name as AssetTypeName, AssetType.SpatialType as AssetTypeSpatialType, AssetType.Prefix as AssetTypePrefix, 
                                AssetType.ForegroundColour as AssetTypeForegroundColour, AssetType.BackgroundColour as AssetTypeBackgroundColour, AssetType.AllowJobs as AssetTypeAllowJobs, AssetType.AllowInspections as AssetTypeAllowInspections, 
                                AssetLocation.Carriageway as AssetLocationCarriageway, AssetLocation.ChainageFrom as AssetLocationChainageFrom, AssetLocation.ChainageTo as AssetLocationChainageTo, AsBinary(Location) as LocationWkb, 
                                AssetLocation._id as AssetLocationId, 
                                ParentAsset._id as ParentAssetID, ParentAsset.Code as ParentAssetCode, ParentAsset.Name as ParentAssetName, ParentAsset.AssetTypeID as ParentAssetTypeID, Road._id as RoadId, AssetType.CompanyID as AssetTypeCompanyID ";

                string distinct = filter.LocationToFilterAndSortBy != null || filter.SpatialFilter != null || filter.NotContractIds.IsNullOrEmpty() == false || filter.ContractIds.IsNullOrEmpty() == false || filter.AssetTypeQuickInspectionTypeNotNull == true || filter.RegionId != null || filter.CouncilId != null ? "distinct " : string.Empty;
                string sql = "select " + distinct + selectClause + @" from Asset ";
                // The first Joins argument is true here, unlike the contract-road queries, so the
                // filter contributes a different set of joins to this per-location query.
                string sqlAssets = sql + $@" inner join ContractAsset on ContractAsset.AssetID=Asset._id and Asset.Status={(int)Status.Active}
                                inner join AssetLocation on AssetLocation.AssetID = Asset._id 
                                left outer join Road on Road.AssetID = Asset._id 
                                {filter.Joins(true, true, false, true)} 
                                where Asset.Status={(int)Status.Active}
                                and AssetLocation.Status={(int)Status.Active}
                                {filter.Where(false)} 
                                order by {filter.OrderBy()}";

                // Execute sql statement to get asset locations from contract roads
                return await _repository.ExecuteQuery(sqlAssets);
            }
            catch (Exception ex)
            {
                await _logService.AddLog(LogLevel.Critical, "AssetLocationAssetService", "Unable to get asset locations", ex);
                return null;
            }
        }

        /// <summary>
        /// Defines row identity for the Distinct call in GetAssetLocationsFromContractRoads. A
        /// row's identity is its asset, its asset location and its contract road.
        /// </summary>
        private class AssetLocationAssetBasicComparer : IEqualityComparer<AssetLocationAsset>
        {
            public bool Equals(AssetLocationAsset x, AssetLocationAsset y)
            {
                // Two rows match when they share a non-null AssetUniqueId or the same AssetID, and
                // also have equal AssetLocationId and ContractRoadID. Two null unique ids never
                // match on their own.
                return ((x.AssetUniqueId != null && x.AssetUniqueId == y.AssetUniqueId) || x.AssetID == y.AssetID) && x.AssetLocationId == y.AssetLocationId && x.ContractRoadID == y.ContractRoadID;
            }

            public int GetHashCode(AssetLocationAsset ala)
            {
                // Hashes the text "uniqueId-assetId-contractRoadId". For example, unique id abc,
                // asset 12 and road 4 hash "abc-12-4".
                return string.Format("{0}-{1}-{2}", ala.AssetUniqueId, ala.AssetID, ala.ContractRoadID).GetHashCode();
            }
        }
    }
}
