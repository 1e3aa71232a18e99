/*
 * Holds two operand strings, a ComparisonOperation and a bool result, as one IResolvable
 * comparison, and renders them back to text in ToString.
 */
using System;
namespace Statements.Models
{
    public class Comparison : IResolvable
    {
        public string Value0 { get; set; }
        public string Value1 { get; set; }
        public ComparisonOperation ComparisonOperation { get; set; }
        /// <summary>
        /// Result comes from IResolvable and is set from outside this class.
        /// </summary>
        public bool Result { get; set; }

        public override string ToString()
        {
            // Stays empty if ComparisonOperation holds a value outside the cases below, which
            // leaves the operands joined with nothing between them.
            var operationValue = "";

            switch (ComparisonOperation)
            {
                case ComparisonOperation.EqualTo:
                    operationValue = "==";
                    break;
                case ComparisonOperation.GreaterThan:
                    operationValue = ">";
                    break;
                case ComparisonOperation.GreaterThanOrEqualTo:
                    operationValue = ">=";
                    break;
                case ComparisonOperation.LessThan:
                    operationValue = "<";
                    break;
                case ComparisonOperation.LessThanOrEqualTo:
                    operationValue = "<=";
                    break;
                case ComparisonOperation.NotEqualTo:
                    operationValue = "!=";
                    break;
                case ComparisonOperation.Assignment:
                    operationValue = "=";
                    break;
            }

            // No spaces are added, so Value0 "a", Value1 "5" and GreaterThan give "a>5".
            return Value0 + operationValue + Value1;
        }
    }
}
