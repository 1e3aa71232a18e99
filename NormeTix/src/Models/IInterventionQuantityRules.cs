/*
 * Intervention quantity rules: minimum, increment and rounding, with enforcement held as a
 * nullable int.
 */
namespace NormeTix.Models
{
    public interface IInterventionQuantityRules
    {
        decimal? MinimumQuantity { get; set; }
        decimal? QuantityIncrement { get; set; }
        int? QuantityRounding { get; set; }
        int? EnforceQuantityRules { get; set; }
    }
}
