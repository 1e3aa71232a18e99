/*
 * Builds SQL WHERE fragments by appending to a caller's StringBuilder. Each method appends only
 * when its filter value is given, and most of them return whether they appended anything. A " and
 * " prefix is added by default so calls can be chained, which means the first clause needs
 * prefixAnd false. Numbers are written as they are, while strings go inside single-quoted
 * literals. For example, AddEqualsClause(sb, "Status", 3, false) followed by AddInClause(sb,
 * "TypeID", new[] {1, 2}) gives "(Status=3) and (TypeID in (1,2))".
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace NormeTix.Services
{
    public class WhereClauseService : IWhereClauseService
    {
        // ==================== Equals Region START ==================== //
        public bool AddEqualsClause(StringBuilder where, string fieldName, int? value, bool prefixAnd = true, bool allowNull = false)
        {
            // The int? value widens to long? and goes to the numeric AddComparisonClause.
            return AddComparisonClause(where, fieldName, value, "=", prefixAnd, allowNull);
        }
        public bool AddEqualsClause(StringBuilder where, string fieldName, string value, bool prefixAnd = true, bool allowNull = false)
        {
            return AddComparisonClause(where, fieldName, value, "=", prefixAnd, allowNull);
        }
        /// <summary>
        /// Matches the value against any of the fields. For example, {"A", "B"} with 5 appends "
        /// and (A=5 or B=5)". A null value appends nothing.
        /// </summary>
        public bool AddEqualsClause(StringBuilder where, string[] fieldNames, int? value, bool prefixAnd = true)
        {
            if (value != null)
            {
                where.Append((prefixAnd ? " and " : "") + "(");
                for (var i = 0; i < fieldNames.Length; i++)
                {
                    if (i > 0) where.Append(" or ");
                    where.Append(string.Format("{0}={1}", fieldNames[i], value));
                }
                where.Append(")");
                return true;
            }
            return false;
        }
        public bool AddNotEqualsClause(StringBuilder where, string fieldName, int? value, bool prefixAnd = true, bool allowNull = false)
        {
            return AddComparisonClause(where, fieldName, value, "<>", prefixAnd, allowNull);
        }
        // ==================== Equals Region END ==================== //
        // ==================== In Region START ==================== //
        public bool AddNotInClause(StringBuilder where, string fieldName, int[] values, bool prefixAnd = true, bool allowNull = false)
        {
            return AddInClause(where, fieldName, values, true, prefixAnd, allowNull);
        }

        /// <summary>
        /// Null or empty arrays append nothing and return false. For example, {1, 2} with not and
        /// allowNull both true appends " and (F is null or F not in (1,2))".
        /// </summary>
        public bool AddInClause(StringBuilder where, string fieldName, int[] values, bool not = false, bool prefixAnd = true, bool allowNull = false)
        {
            if (values != null && values.Length > 0)
            {
                where.Append((prefixAnd ? " and " : "") + "(" + (allowNull ? fieldName + " is null or " : "") + fieldName + (not ? " not" : "") + " " + "in (" + string.Join(",", values) + "))");
                return true;
            }
            return false;
        }
        // ==================== In Region END ==================== //
        public bool AddGreaterThanOrEqualToClause(StringBuilder where, string fieldName, long? value, bool prefixAnd = true, bool allowNull = false, string isNullFieldName = null)
        {
            return AddComparisonClause(where: where, fieldName: fieldName, value: value, comparison: ">=", prefixAnd: prefixAnd, allowNull: allowNull, isNullFieldName: isNullFieldName);
        }
        public bool AddLessThanOrEqualToClause(StringBuilder where, string fieldName, long? value, bool prefixAnd = true, bool allowNull = false, string isNullFieldName = null)
        {
            return AddComparisonClause(where: where, fieldName: fieldName, value: value, comparison: "<=", prefixAnd: prefixAnd, allowNull: allowNull, isNullFieldName: isNullFieldName);
        }
        public bool AddLessThanClause(StringBuilder where, string fieldName, long? value, bool prefixAnd = true, bool allowNull = false)
        {
            return AddComparisonClause(where: where, fieldName: fieldName, value: value, comparison: "<", prefixAnd: prefixAnd, allowNull: allowNull);
        }

        /// <summary>
        /// Every numeric comparison funnels through here, so the wrapping, null handling and format
        /// are the same for all of them.
        /// </summary>
        private bool AddComparisonClause(StringBuilder where, string fieldName, long? value, string comparison, bool prefixAnd = true, bool allowNull = false, string isNullFieldName = null)
        {
            if (value != null)
            {
                if (!string.IsNullOrWhiteSpace(isNullFieldName))
                {
                    // Replaces fieldName itself, so allowNull's "is null" test also applies to the
                    // IfNull expression. For example, "End", 100, ">=" with isNullFieldName
                    // "Start" gives " and (IfNull(End,Start)>=100)".
                    fieldName = "IfNull(" + fieldName + "," + isNullFieldName + ")";
                }
                where.Append(string.Format(
                                    "{0}({1}{2}{3}{4})",
                                    prefixAnd ? " and " : "",
                                    allowNull ? fieldName + " is null or " : "",
                                    fieldName,
                                    comparison,
                                    value
                                            ));
                return true;
            }
            return false;
        }

        private bool AddComparisonClause(StringBuilder @where, string fieldName, string value, string comparison,
            bool prefixAnd = true, bool allowNull = false)
        {
            // Null, empty and whitespace-only values all append nothing.
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Each single quote is doubled, which is how SQL writes a quote inside a literal.
                // For example, "O'Neil" gives " and (Name='O''Neil')". With allowNull, an empty
                // string also matches.
                @where.Append((prefixAnd ? " and " : "") + "(" + (allowNull ? fieldName + " is null or " + fieldName + " = '' or " : "") + fieldName + comparison + "'" + value.Replace("'", "''") + "')");
                return true;
            }
            return false;
        }
        /// <summary>
        /// True gives "field=value" and false gives "field&lt;&gt;value". value is inserted as it
        /// is and the clause has no parentheses.
        /// </summary>
        public bool AddBooleanClause(StringBuilder where, bool? filterProperty, string fieldName, string value, bool prefixAnd = true)
        {
            if (filterProperty != null)
            {
                where.Append((prefixAnd ? " and " : "") + fieldName);
                if (filterProperty == true)
                {
                    where.Append("=");
                }
                else
                {
                    where.Append("<>");
                }
                where.Append(value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only true appends anything; false and null both leave the builder unchanged.
        /// </summary>
        public bool AddBooleanTrueClause(StringBuilder where, bool? filterProperty, string fieldName, string value, bool prefixAnd = true)
        {
            if (filterProperty == true)
            {
                where.Append((prefixAnd ? " and " : "") + fieldName + "=" + value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The flag reads in reverse: true appends "is not null" and false appends "is null".
        /// </summary>
        public bool AddNotNullClause(StringBuilder where, bool? filterProperty, string fieldName, bool prefixAnd = true)
        {
            if (filterProperty != null)
            {
                where.Append((prefixAnd ? " and " : "") + fieldName + " is ");
                if (filterProperty == true)
                {
                    where.Append("not ");
                }
                where.Append("null");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Always appends and returns nothing, joining the fields with " or " inside one pair of
        /// parentheses.
        /// </summary>
        public void AddNotNullClause(StringBuilder @where, List<string> fieldNames, bool prefixAnd = true)
        {
            if (prefixAnd)
            {
                @where.Append(" and ");
            }

            @where.Append("(");

            foreach (var f in fieldNames)
            {
                @where.Append(f + " is not null");
                if (fieldNames.IndexOf(f) < (fieldNames.Count - 1))
                {
                    @where.Append(" or ");
                }
            }

            @where.Append(")");
        }

        /// <summary>
        /// Only true appends. With prefixAnd false, the fragment starts with two spaces instead of
        /// " and ".
        /// </summary>
        public bool AddNotNullTrueClause(StringBuilder where, bool? filterProperty, string fieldName, bool prefixAnd = true)
        {
            if (filterProperty != null)
            {
                if (filterProperty == true)
                {
                    @where.Append(" " + (prefixAnd ? "and" : "") + " " + fieldName + " is not null");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same as AddNotNullTrueClause but appends "is null".
        /// </summary>
        public bool AddNullTrueClause(StringBuilder where, bool? filterProperty, string fieldName, bool prefixAnd = true)
        {
            if (filterProperty != null)
            {
                if (filterProperty == true)
                {
                    @where.Append(" " + (prefixAnd ? "and" : "") + " " + fieldName + " is null");
                    return true;
                }
            }
            return false;
        }
    }
}
