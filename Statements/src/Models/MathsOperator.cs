/*
 * Arithmetic operators with fixed numeric values 0 to 3.
 */
namespace Statements.Models
{
    public enum MathsOperator
    {
        Plus = 0,
        Minus = 1,
        Division = 2,
        Multiplication = 3
    }
}
