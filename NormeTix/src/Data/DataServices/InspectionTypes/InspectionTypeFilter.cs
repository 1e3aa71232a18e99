/*
 * Builds SQL condition text that narrows a query over InspectionType rows. Joins contributes
 * nothing, and Where returns a chain of fragments that each start with " and", one for each
 * property that is set. The text must therefore follow an existing condition. The outer query must
 * also name the table InspectionType, because the subqueries correlate on InspectionType._id.
 * Properties left null or empty add nothing.
 */
namespace NormeTix.Data.DataServices.InspectionTypes
{
    using NormeTix.Extensions;
    using NormeTix.Models;
    using static NormeTix.DatabaseValue;
    using System.Collections.Generic;
    using System.Linq;

    public class InspectionTypeFilter : IInspectionTypeFilter
    {
        public List<int> AssetTypeIDs { get; set; }
        public bool? AssetTypeIdIsNull { get; set; }
        public List<int> ContractIDs { get; set; }
        public bool? AllowNoContracts { get; set; }
        public int? Category { get; set; }
        public List<InspectionTypeCategory> Categories { get; set; }

        public string Joins()
        {
            return "";
        }

        public string Where()
        {
            var where = "";

            // Requires an active ContractInspectionType link to one of the listed contracts. The
            // parenthesis opened here closes below so that the optional "no active link at all"
            // alternative stays grouped with this test rather than with the whole where clause.
            if (!this.ContractIDs.IsNullOrEmpty())
            {
                where += $" and (exists (select _id from {ContractInspectionType.TableNameConst} where ContractID in ({string.Join(",", this.ContractIDs)}) and InspectionTypeID=InspectionType._id and {ContractInspectionType.TableNameConst}.Status = {(int)Status.Active})";
                if (this.AllowNoContracts == true)
                {
                    where += $" or not exists (select _id from {ContractInspectionType.TableNameConst} where InspectionTypeID=InspectionType._id and {ContractInspectionType.TableNameConst}.Status = {(int)Status.Active})";
                }
                where += ")";
            }

            // Applied independently of ContractIDs: false keeps only types with at least one
            // active link to any contract, while null adds no condition.
            if (this.AllowNoContracts == false)
            {
                where += $" and exists (select _id from {ContractInspectionType.TableNameConst} where InspectionTypeID=InspectionType._id and {ContractInspectionType.TableNameConst}.Status = {(int)Status.Active})";
            }

            if (this.Category != null)
            {
                where += $" and InspectionType.Category={this.Category} ";
            }

            if (this.Categories != null)
            {
                where += $" and (InspectionType.Category in (" + string.Join(",", this.Categories.Select(c => (int)c)) + "))";
            }

            // Types with no asset type also pass, so AssetTypeIDs = [4] keeps types whose
            // AssetTypeID is 4 or null.
            if (!this.AssetTypeIDs.IsNullOrEmpty())
            {
                where += " and (InspectionType.AssetTypeID in ("
                    + string.Join(",", this.AssetTypeIDs)
                    + ") or InspectionType.AssetTypeID is null) ";
            }

            // True yields "is null", false yields "is not null".
            if (this.AssetTypeIdIsNull != null)
            {
                var isNull = ((bool)this.AssetTypeIdIsNull);
                where += " and InspectionType.AssetTypeID is " + (!isNull ? "not " : "") + "null";
            }

            return where;
        }
    }
}
