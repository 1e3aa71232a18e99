/*
 * A sqlite-net row holding a two-level reference for a contract, tied through optional ids to an
 * intervention, inspection type, asset, road, classification, task or reference item.
 */
using SQLite;

namespace NormeTix.Models
{
    public class ContractReference : ITable
    {
        public const string TableNameConst = "ContractReference";
        public string TableName { get { return TableNameConst; } }

        [PrimaryKey]
        public int _id { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public int ContractID { get; set; }
        public int? InterventionID { get; set; }    // MaintenanceType
        public int? InspectionTypeID { get; set; }
        public string Reference1 { get; set; }      // Top Level Reference
        public string Reference2 { get; set; }      // Sub Reference
        /// <summary>
        /// Estimates and quantity are nullable decimals, so an absent figure stays null instead of
        /// becoming 0.
        /// </summary>
        public decimal? EstimatedDuration { get; set; }
        public int? AssetID { get; set; }
        public int? ContractRoadID { get; set; }
        public int? ClassificationID { get; set; }  // Inspection reason e.g. Customer Request, Safety etc.
        public decimal? Quantity { get; set; }
        public decimal? EstimatedCost { get; set; }
        public int? AssetDefinitionID { get; set; }
        public int? AssetCustomReferenceItemID { get; set; }
        public int? JobTaskID { get; set; }
        public int? InspectionTaskID { get; set; }
        /// <summary>
        /// Four typed custom slots, text, bit, number and date, each nullable so any subset can be
        /// filled; the date is kept as a long, not a DateTime.
        /// </summary>
        public string CustomText { get; set; }
        public bool? CustomBit { get; set; }
        public decimal? CustomNumber { get; set; }
        public long? CustomDate { get; set; }
        public int? CustomReferenceItemID { get; set; }
    }
}
