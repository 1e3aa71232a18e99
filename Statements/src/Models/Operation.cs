/*
 * One arithmetic step: two string operands, an operator and a string result.
 */
namespace Statements.Models
{
    public class Operation
    {
        public string Value0 { get; set; }
        public string Value1 { get; set; }
        public MathsOperator Operator { get; set; }
        public string Result { get; set; }
    }
}
