/*
 * The operators a Comparison can hold; Comparison.ToString gives each its own symbol.
 */
namespace Statements.Models
{
    public enum ComparisonOperation
    {
        EqualTo,
        NotEqualTo,
        GreaterThan,
        GreaterThanOrEqualTo,
        LessThan,
        LessThanOrEqualTo,
        Assignment
    }
}
