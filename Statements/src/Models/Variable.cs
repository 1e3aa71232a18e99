/*
 * Pairs an object of any type with the name it goes by.
 */
namespace Statements.Models
{
    public class Variable
    {
        public object Object { get; set; }
        public string VariableName { get; set; }
    }
}
