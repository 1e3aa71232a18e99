/*
 * Parses a JSON condition tree and evaluates it against the current task view models. The
 * constructor reads logic, operator, field and value from one JSON object, then builds a child
 * TaskExpression from each item of its filters array, recursively. EvaluateExpression first tests
 * this node's own operator against the task whose TaskID matches field, then folds each child's
 * result in using the node's and/or logic. A node whose result stays unknown counts as false, so a
 * tree with no usable condition never passes.
 */
using System.Collections.Generic;
using System.Linq;
using NormeTix.Extensions;
using NormeTix.Services;
using NormeTix.ViewModels;
using Newtonsoft.Json.Linq;

namespace NormeTix.LocalModels
{
    public class TaskExpression
    {
        /// <summary>
        /// Null when logic is missing or is neither "or" nor "and". Then, if the node has no result
        /// of its own, only the first child's result is used and later children are ignored.
        /// </summary>
        public DatabaseValue.ExpressionLogic? Logic { get; set; }

        /// <summary>
        /// Null when field is absent or is not an integer.
        /// </summary>
        public int? TaskID { get; set; }

        public DatabaseValue.ExpressionOperator? Operator { get; set; }

        /// <summary>
        /// Only integer values are kept. A non-numeric value leaves this null, so Equals on a
        /// dropdown with nothing selected compares null with null and is true.
        /// </summary>
        public int? IntValue { get; set; }

        public List<TaskExpression> Expressions { get; set; }

        /// <summary>
        /// Returns true only when the fold ends on a definite true. Operators other than the four
        /// handled, unmatched tasks and other field types give the node no result of its own.
        /// </summary>
        public bool EvaluateExpression( List<TaskViewModel> allTasks )
        {
            bool? expressionEvaluation = null;
            if ( Operator != null )
            {
                // Takes the first task whose TaskID equals this node's. With no match the node has
                // no result of its own.
                var taskViewModel = allTasks.Find( t => t.TaskID == TaskID );

                if ( taskViewModel != null )
                {
                    // Dropdown fields compare the selected item's _id. With nothing selected, ?.
                    // gives null, so Equals 5 is false and NotEquals 5 is true.
                    if ( taskViewModel.FieldType == DatabaseValue.TaskFieldType.SingleSelectDropDown )
                    {
                        // Any other operator, such as LessThan or Contains, leaves the result
                        // null.
                        switch ( Operator )
                        {
                            case DatabaseValue.ExpressionOperator.Equals:
                                expressionEvaluation = taskViewModel.SelectedReferenceItem?._id == IntValue;
                                break;
                            case DatabaseValue.ExpressionOperator.NotEquals:
                                expressionEvaluation = taskViewModel.SelectedReferenceItem?._id != IntValue;
                                break;
                            case DatabaseValue.ExpressionOperator.IsNull:
                                expressionEvaluation = taskViewModel.SelectedReferenceItem == null;
                                break;
                            case DatabaseValue.ExpressionOperator.IsNotNull:
                                expressionEvaluation = taskViewModel.SelectedReferenceItem != null;
                                break;
                        }
                    }
                    else if ( taskViewModel.FieldType == DatabaseValue.TaskFieldType.BitNullable )
                    {
                        // BitNullable fields compare CustomNumber directly; for example,
                        // CustomNumber 1 with Equals and value 1 is true, while a null
                        // CustomNumber satisfies only IsNull and NotEquals.
                        switch ( Operator )
                        {
                            case DatabaseValue.ExpressionOperator.Equals:
                                expressionEvaluation = taskViewModel.CustomNumber == IntValue;
                                break;
                            case DatabaseValue.ExpressionOperator.NotEquals:
                                expressionEvaluation = taskViewModel.CustomNumber != IntValue;
                                break;
                            case DatabaseValue.ExpressionOperator.IsNull:
                                expressionEvaluation = taskViewModel.CustomNumber == null;
                                break;
                            case DatabaseValue.ExpressionOperator.IsNotNull:
                                expressionEvaluation = taskViewModel.CustomNumber != null;
                                break;
                        }
                    }
                }
            }

            // Children are folded in order, starting from the node's own result if it has one.
            if ( !Expressions.IsNullOrEmpty() )
            {
                foreach ( var expression in Expressions )
                {
                    // While no result exists, the child's result is taken as it is, whatever Logic
                    // says.
                    if ( expressionEvaluation == null )
                    {
                        expressionEvaluation = expression.EvaluateExpression( allTasks );
                    }
                    else if ( Logic != null )
                    {
                        // Each child is evaluated even when the outcome is already settled, so
                        // every nested node is visited.
                        switch ( Logic )
                        {
                            case DatabaseValue.ExpressionLogic.OrLogic:
                            {
                                var currentExpressionEvaluation = expressionEvaluation;
                                // A true child forces true, otherwise the earlier value stays; for
                                // example, own false, then children false and true, gives true.
                                expressionEvaluation = expression.EvaluateExpression( allTasks ) ? true : currentExpressionEvaluation;
                                break;
                            }
                            case DatabaseValue.ExpressionLogic.AndLogic:
                            {
                                var currentExpressionEvaluation = expressionEvaluation;
                                // A false child forces false, otherwise the earlier value stays;
                                // for example, own true, then children true and false, gives
                                // false.
                                expressionEvaluation = expression.EvaluateExpression( allTasks ) ? currentExpressionEvaluation : false;
                                break;
                            }
                        }
                    }
                }
            }

            // A null result, such as no matching task and no children, counts as false.
            return expressionEvaluation == true;
        }

        /// <summary>
        /// Maps the JSON operator string by exact, case-sensitive match. Unknown or null strings
        /// give null, which skips the node's own test.
        /// </summary>
        private DatabaseValue.ExpressionOperator? GetOperatorEnumeration( string operatorString )
        {
            switch ( operatorString )
            {
                case "eq":
                    return DatabaseValue.ExpressionOperator.Equals;
                case "neq":
                    return DatabaseValue.ExpressionOperator.NotEquals;
                case "isnull":
                    return DatabaseValue.ExpressionOperator.IsNull;
                case "isnotnull":
                    return DatabaseValue.ExpressionOperator.IsNotNull;
                case "lt":
                    return DatabaseValue.ExpressionOperator.LessThan;
                case "lte":
                    return DatabaseValue.ExpressionOperator.LessThanOrEqual;
                case "gt":
                    return DatabaseValue.ExpressionOperator.GreaterThan;
                case "gte":
                    return DatabaseValue.ExpressionOperator.GreaterThanOrEqual;
                case "startswith":
                    return DatabaseValue.ExpressionOperator.StartsWith;
                case "doesnotstartwith":
                    return DatabaseValue.ExpressionOperator.DoesNotStartWith;
                case "endswith":
                    return DatabaseValue.ExpressionOperator.EndsWith;
                case "doesnotendwith":
                    return DatabaseValue.ExpressionOperator.DoesNotEndWith;
                case "contains":
                    return DatabaseValue.ExpressionOperator.Contains;
                case "doesnotcontain":
                    return DatabaseValue.ExpressionOperator.DoesNotContain;
                case "isempty":
                    return DatabaseValue.ExpressionOperator.IsEmpty;
                case "isnotempty":
                    return DatabaseValue.ExpressionOperator.IsNotEmpty;
                default:
                    return null;
            }
        }

        /// <summary>
        /// JObject.Parse throws if the text is not a JSON object, and missing keys leave the
        /// matching properties null.
        /// </summary>
        public TaskExpression( string jsonString )
        {
            var taskExpressionJson = JObject.Parse( jsonString );

            // Only lowercase "or" and "and" are recognised.
            var logicString = taskExpressionJson[ "logic" ]?.ToString();

            switch ( logicString )
            {
                case "or":
                    Logic = DatabaseValue.ExpressionLogic.OrLogic;
                    break;
                case "and":
                    Logic = DatabaseValue.ExpressionLogic.AndLogic;
                    break;
            }

            var operatorString = taskExpressionJson[ "operator" ]?.ToString();
            Operator = GetOperatorEnumeration( operatorString );
            
            // Field and value are read through ToString, so both the JSON number 7 and the string
            // "7" parse to 7.
            if ( int.TryParse( taskExpressionJson[ "field" ]?.ToString(), out int taskId ) )
            {
                TaskID = taskId;
            }
            
            if ( int.TryParse( taskExpressionJson[ "value" ]?.ToString(), out int intValue ) )
            {
                IntValue = intValue;
            }

            // The constructor always sets Expressions to a list, which is empty when filters is
            // absent.
            Expressions = new List<TaskExpression>();
            var expressionJTokens = taskExpressionJson[ "filters" ]?.ToList();
            if ( expressionJTokens != null )
            {
                foreach ( var expressionJToken in expressionJTokens )
                {
                    // Each child is serialised back to text and parsed by this same constructor,
                    // so the tree is as deep as the JSON nesting.
                    var expression = new TaskExpression( expressionJToken.ToString() );
                    Expressions.Add( expression );
                }
            }
        }
    }
}
