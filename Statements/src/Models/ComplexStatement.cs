/*
 * Groups child IResolvable items with LogicalOperations that join them, links to an enclosing
 * ComplexStatement, and keeps a bool result and an evaluated string.
 */
using System.Collections.Generic;

namespace Statements.Models
{
    public class ComplexStatement : IResolvable
    {
        /// <summary>
        /// Both lists start empty rather than null, so items can be added at once.
        /// </summary>
        public List<IResolvable> Statements { get; set; } = new List<IResolvable>();
        public List<LogicalOperation> LogicalOperations { get; set; } = new List<LogicalOperation>();
        public ComplexStatement ParentStatement { get; set; }
        public bool Result { get; set; }
        public string EvaluatedMathsString { get; set; }

    }
}
