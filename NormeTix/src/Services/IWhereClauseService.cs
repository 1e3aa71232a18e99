/*
 * Where-clause builder contract. Each method takes the caller's StringBuilder, named where with an
 * @ escape, and every method except the list form of AddNotNullClause returns a bool. prefixAnd
 * defaults to true throughout, and allowNull, where present, defaults to false.
 */
using System.Collections.Generic;
using System.Text;

namespace NormeTix.Services
{
    public interface IWhereClauseService
    {
        bool AddEqualsClause(StringBuilder @where, string fieldName, int? value, bool prefixAnd = true, bool allowNull = false);
        bool AddEqualsClause(StringBuilder @where, string fieldName, string value, bool prefixAnd = true, bool allowNull = false);

        /// <summary>
        /// This array overload takes several field names and has no allowNull parameter.
        /// </summary>
        bool AddEqualsClause(StringBuilder @where, string[] fieldNames, int? value, bool prefixAnd = true);

        bool AddNotEqualsClause(StringBuilder @where, string fieldName, int? value, bool prefixAnd = true, bool allowNull = false);
        bool AddNotInClause(StringBuilder @where, string fieldName, int[] values, bool prefixAnd = true, bool allowNull = false);
        /// <summary>
        /// not comes before prefixAnd here, so the positional call AddInClause(sb, f, ids, false)
        /// sets not, not prefixAnd.
        /// </summary>
        bool AddInClause(StringBuilder @where, string fieldName, int[] values, bool not = false, bool prefixAnd = true, bool allowNull = false);

        /// <summary>
        /// Comparison clauses take long? values; isNullFieldName is optional here and is absent
        /// from AddLessThanClause.
        /// </summary>
        bool AddGreaterThanOrEqualToClause(StringBuilder @where, string fieldName, long? value, bool prefixAnd = true, bool allowNull = false,
            string isNullFieldName = null);

        bool AddLessThanOrEqualToClause(StringBuilder @where, string fieldName, long? value, bool prefixAnd = true, bool allowNull = false,
            string isNullFieldName = null);

        bool AddLessThanClause(StringBuilder @where, string fieldName, long? value, bool prefixAnd = true, bool allowNull = false);

        /// <summary>
        /// Boolean clauses take a nullable filterProperty, the field name and a string value.
        /// </summary>
        bool AddBooleanClause(StringBuilder @where, bool? filterProperty, string fieldName,
            string value, bool prefixAnd = true);

        bool AddBooleanTrueClause(StringBuilder @where, bool? filterProperty, string fieldName,
            string value, bool prefixAnd = true);

        bool AddNotNullClause(StringBuilder @where, bool? filterProperty, string fieldName, bool prefixAnd = true);
        /// <summary>
        /// This list overload returns void, unlike the single-field form.
        /// </summary>
        void AddNotNullClause(StringBuilder @where, List<string> fieldNames, bool prefixAnd = true);
        bool AddNotNullTrueClause(StringBuilder @where, bool? filterProperty, string fieldName, bool prefixAnd = true);
        bool AddNullTrueClause(StringBuilder @where, bool? filterProperty, string fieldName, bool prefixAnd = true);
    }
}
