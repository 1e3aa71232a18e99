/*
 * The two ways to join results: And, Or.
 */
namespace Statements.Models
{
    public enum LogicalOperation
    {
        And,
        Or
    }
}
