/*
 * One filter clause: a field, a typed value in one of five nullable slots, an operator, an
 * optional conjunction and nested clauses for grouping.
 */
using System;
using System.Collections.Generic;

namespace NormeTix.Models
{
    public class FieldValue
    {
        public string Field;
        public int? IntValue;
        public decimal? DecimalValue;
        public bool? BooleanValue;
        public string StringValue;
        public DateTime? DateValue;
        public DatabaseValue.FilterOperator FilterOperator;
        public DatabaseValue.FilterConjunction? FieldValueConjunction;
        public List<FieldValue> NestedClauses;
    }
}
