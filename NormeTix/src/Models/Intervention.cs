/*
 * Describes an intervention for an activity: the comments and photo counts it requires, its marker
 * text and colours, and the quantity settings it exposes through IInterventionQuantityRules.
 */
namespace NormeTix.Models
{
    using SQLite;

    public class Intervention : ITable, IInterventionQuantityRules
    {
        public const string TableNameConst = "Intervention";
        public string TableName => TableNameConst;

        [PrimaryKey] public int _id { get; set; }
        public int ActivityID { get; set; }
        public int ActivityType { get; set; }
        public string Name { get; set; }
        public int Status { get; set; }
        public long? Modified { get; set; }
        public int ModifiedUserID { get; set; }
        public string Code { get; set; }
        public bool MandatoryComments { get; set; }
        /// <summary>
        /// Counts of photos needed before, during and after the work, stored as plain integers.
        /// </summary>
        public int MandatoryBeforePhotos { get; set; }
        public int MandatoryDuringPhotos { get; set; }
        public int MandatoryAfterPhotos { get; set; }
        public int? DistressModeID { get; set; }
        public int? DistressConditionScore { get; set; }
        public int? UnitID { get; set; }
        public string Keywords { get; set; }
        public int? JobTypeID { get; set; }
        /// <summary>
        /// The minimum, increment, rounding and enforcement settings are all nullable, so each
        /// quantity rule can be left unset.
        /// </summary>
        public decimal? MinimumQuantity { get; set; }
        public decimal? QuantityIncrement { get; set; }
        public int? QuantityRounding { get; set; }
        public int? EnforceQuantityRules { get; set; }
        public int? CreateChildJob { get; set; }
        public int? Usage { get; set; }
        public string MarkerText { get; set; }
        public string MarkerForeColour { get; set; }
        public string MarkerBackColour { get; set; }

        public override string ToString()
        {
            // Joins Code and Name with a space: Code "R1" and Name "Patch" give "R1 Patch". A null
            // Code gives " Patch", because concatenation treats null as empty.
            return Code + " " + Name;
        }
    }
}
