/*
 * The contract for evaluating statement text to a string or a bool, swapping variables and object
 * properties into it, finding the objects it uses, and setting a property from an action
 * statement.
 */
using System;
using System.Collections.Generic;
using Statements.Models;
namespace Statements.Services
{
    public interface IStatementService
    {
        bool EvaluateStatementAsBoolWithVariables(string statement, List<Variable> objectNames, List<DateTime> publicHolidays = null);
        string EvaluateStatement(string statement, List<DateTime> publicHolidays = null);
        bool EvaluateStatementAsBool(string statement, List<DateTime> publicHolidays = null);
        /// <summary>
        /// Property identifiers are kept by default, and empty strings for null values are off
        /// unless asked for.
        /// </summary>
        string ReplaceAllPropertiesInStatement(string statement, List<Variable> objectNames, List<DateTime> publicHolidays = null, bool includePropertyIdentifiers = true, bool emptyStringWhenNull = false);
        /// <summary>
        /// Unlike the other members, publicHolidays has no default here, so every caller must pass
        /// a value, even if it is null.
        /// </summary>
        string ReplaceVariablesInStatement(string statement, List<DateTime> publicHolidays, bool includePropertyIdentifiers = true);
        List<Variable> GetListOfObjectsUsedInStatement(string statement, List<Variable> possibleObjects);

        void SetPropertyFromStatement(object objectWithProperty, string actionStatement);
    }
}
