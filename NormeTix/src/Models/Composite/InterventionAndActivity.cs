/*
 * An intervention joined with its activity and unit, carrying the quantity rule fields needed for
 * IInterventionQuantityRules.
 */
namespace NormeTix.Models.Composite
{
    public class InterventionAndActivity : IInterventionQuantityRules
    {
        public int InterventionID { get; set; }
        public int ActivityID { get; set; }
        public string InterventionCode { get; set; }
        public string ActivityCode { get; set; }
        public string InterventionName { get; set; }
        public string ActivityName { get; set; }
        public int? UnitID { get; set; }
        public int? JobTypeID { get; set; }
        public string UnitName { get; set; }
        public int UnitType { get; set; }
        public decimal? MinimumQuantity { get; set; }
        public decimal? QuantityIncrement { get; set; }
        public int? QuantityRounding { get; set; }
        public int? EnforceQuantityRules { get; set; }

        public override string ToString()
        {
            // The activity code is left out when the intervention code already starts with it: for
            // activity "RD", intervention "RD12" gives "RD12 name" and "12" gives "RD 12 name". A
            // null InterventionCode takes the longer form, and ActivityCode must not be null when
            // InterventionCode is set.
            if (InterventionCode?.StartsWith(ActivityCode) ?? false)
                return $"{InterventionCode} {InterventionName}";
            else
                return $"{ActivityCode} {InterventionCode} {InterventionName}";
        }
    }
}
