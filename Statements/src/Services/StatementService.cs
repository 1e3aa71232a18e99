/*
 * Evaluates text statements made of numbers, quoted strings, #-wrapped timestamps, booleans,
 * brackets, arithmetic, comparisons and && / ||, and fills {name.Property} placeholders from
 * supplied objects by reflection. EvaluateStatement runs a fixed pipeline over one string:
 * today/now tokens become timestamps, "text"[i] picks a character, bracketed groups recurse
 * through the same pipeline, && then || are reduced, then * and / before + and -, and a remaining
 * comparison becomes True or False. Each stage rewrites the text and passes it on, writing results
 * back as plain, quoted or #-wrapped text, so the stage order is the operator precedence. Object
 * placeholders must be replaced beforehand, as EvaluateStatementAsBoolWithVariables does, while
 * SetPropertyFromStatement writes an assignment's value back onto an object. The publicHolidays
 * list is passed down to the date maths, where it decides which days count as working days.
 */
using Statements.Extensions;
using Statements.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Statements.Services
{
    /// <summary>
    /// Keeps no state besides the constants below; every method works only on its arguments and on
    /// the statement string it rewrites.
    /// </summary>
    public class StatementService : IStatementService
    {
        /// <summary>
        /// Substitutes the {name.Property} placeholders for the listed objects and then evaluates
        /// the rewritten text; the same holiday list serves the date maths inside placeholders and
        /// the date maths in the statement itself.
        /// </summary>
        public bool EvaluateStatementAsBoolWithVariables(string statement, List<Variable> objectNames, List<DateTime> publicHolidays = null)
        {
            statement = ReplaceAllPropertiesInStatement(statement, objectNames, publicHolidays);
            return EvaluateStatementAsBool(statement, publicHolidays);
        }

        /// <summary>
        /// Returns the reduced text rather than a typed value: a number such as "3", a quoted
        /// string, a #-wrapped timestamp, or "True"/"False". Each step hands its rewritten string
        /// to the next, so this order sets precedence.
        /// </summary>
        public string EvaluateStatement(string statement, List<DateTime> publicHolidays = null)
        {
            // The today/now tokens go first because their date maths and :format parts contain +,
            // - and : characters that the operator stages would otherwise split apart.
            string evaluatedStatement = ReplaceVariablesInStatement(statement, publicHolidays);
            // Turns "text"[i] into a one-character quoted string before any operator stage reads
            // operands.
            evaluatedStatement = ReplaceStringsWithChars(evaluatedStatement);
            // Brackets are collapsed before the operators so every group reaches the later stages
            // as a single value.
            evaluatedStatement = EvaluateBrackets(evaluatedStatement, publicHolidays);
            // Logical operators are split before arithmetic; each && or || operand is reduced
            // through EvaluateComparison, which runs the arithmetic on both sides of its own
            // comparison.
            evaluatedStatement = EvaluateLogicalOperations(evaluatedStatement, publicHolidays);
            evaluatedStatement = EvaluateOperations(evaluatedStatement, publicHolidays);
            // A comparison is resolved only when an operator such as == or < remains. For "1+2==3"
            // the arithmetic stage yields "3==3", the = signs serving only as operand boundaries
            // there, and this step turns it into "True"; for "1+2" the result stays "3".
            if (EvaluateComparison(evaluatedStatement, publicHolidays) is bool comparison) evaluatedStatement = comparison.ToString();
            return evaluatedStatement;
        }

        /// <summary>
        /// Any result that is not a boolean text, such as "3" or a quoted string, counts as false.
        /// </summary>
        public bool EvaluateStatementAsBool(string statement, List<DateTime> publicHolidays = null) => bool.TryParse(EvaluateStatement(statement, publicHolidays), out bool result) ? result : false;

        /// <summary>
        /// Repeatedly takes the first "(", finds its matching ")", evaluates the inside with the
        /// full EvaluateStatement pipeline and splices the result in place of the whole group. For
        /// "(1+(2*3))*2" the inside "1+(2*3)" recurses, its inner group becomes "6", then the whole
        /// becomes "7", leaving "7*2".
        /// </summary>
        private string EvaluateBrackets(string statement, List<DateTime> publicHolidays = null)
        {
            string evaluatedStatement = statement;
            int openIndex = statement.IndexOf("(");
            while (openIndex >= 0)
            {
                // The tz(...) arguments have to survive as literal text for date maths.
                if (openIndex >= 2 && evaluatedStatement.Substring(openIndex - 2, 3) == "tz(")
                {
                    // Only this "(" is stepped over; after any later replacement the scan restarts
                    // from the beginning, meets the same tz( again and skips it again.
                    openIndex = evaluatedStatement.IndexOf('(', openIndex + 1);
                    continue;
                }

                // Start with the first ")" after the opener; each extra "(" found before it pushes
                // the close one ")" further. For "(1+(2*3))" the first ")" is at 7 and a "(" sits
                // at 3, so the close moves to 8, matching the outer group. With no ")" at all
                // closeIndex stays -1 and the Substring below throws.
                var closeIndex = evaluatedStatement.IndexOf(")", openIndex);
                var nestedOpenIndex = evaluatedStatement.IndexOf("(", openIndex + 1);
                while (nestedOpenIndex >= 0 && nestedOpenIndex < closeIndex && closeIndex >= 0)
                {
                    nestedOpenIndex = evaluatedStatement.IndexOf("(", nestedOpenIndex + 1);
                    closeIndex = evaluatedStatement.IndexOf(")", closeIndex + 1);
                }

                var startIndex = openIndex + 1;
                var length = closeIndex - startIndex;
                string bracketedStatement = evaluatedStatement.Substring(startIndex, length);
                string evaluatedBracketStatement = EvaluateStatement(bracketedStatement, publicHolidays);
                // Removing length + 2 characters starting at the opener drops both parentheses
                // along with the inside.
                evaluatedStatement = evaluatedStatement.Remove(startIndex - 1, length + 2);
                evaluatedStatement = evaluatedStatement.Insert(startIndex - 1, evaluatedBracketStatement);

                // The text has changed length, so the search starts over from the beginning
                // instead of continuing from the old index.
                openIndex = evaluatedStatement.IndexOf("(");
            }
            return evaluatedStatement;
        }

        /// <summary>
        /// Wraps each regex match in a mutable RegexMatch so the overload below can shift and
        /// consume it.
        /// </summary>
        private StringReplaceResult ReplaceOperationsInString(string statement,
            Regex regex,
            Func<IEnumerable<RegexMatch>, IEnumerable<RegexMatch>> matchFilter,
            Func<string, string, string, string> stringReplacement) {
            return ReplaceOperationsInString(statement,
                regex.Matches(statement).ToList().Select(match => new RegexMatch() { Index = match.Index, Value = match.Value }),
                matchFilter, stringReplacement);
        }

        /// <summary>
        /// Reduces binary operators left to right. For each match picked by matchFilter, the left
        /// operand runs from the end of the nearest earlier live operator (or the start) to this
        /// operator, and the right operand to the next live operator (or the end); that span is
        /// replaced by stringReplacement(pre, post, op). Operators outside the filter still bound
        /// operands. For "8-2-1" the first - gives "6-1", then the second sees "6" and "1" and
        /// gives "5".
        /// </summary>
        private StringReplaceResult ReplaceOperationsInString(string statement,
            IEnumerable<RegexMatch> matches,
            Func<IEnumerable<RegexMatch>, IEnumerable<RegexMatch>> matchFilter,
            Func<string, string, string, string> stringReplacement,
            Func<RegexMatch, bool> additionalCheckForNextMatch = null) {
            StringReplaceResult stringReplaceResult = new StringReplaceResult();
            string evaluatedStatement = statement;
            // Fresh copies leave the caller's objects untouched; filteredMatches holds the same
            // objects as adjustedMatches, so consuming or shifting a match below shows in both
            // lists and in the returned AdjustedMatches.
            var adjustedMatches = matches.Select(match => new RegexMatch() { Index = match.Index, Value = match.Value }).ToList();
            var filteredMatches =
                matchFilter == null
                ? adjustedMatches.ToList()
                : matchFilter(adjustedMatches).ToList();
            // Without a check every live operator can end the right operand.
            if (additionalCheckForNextMatch == null) {
                additionalCheckForNextMatch = m => true;
            }
            foreach (RegexMatch regexMatch in filteredMatches) {
                // End index of the nearest earlier operator still in the text; consumed matches
                // have an empty Value, so Length 0, and are skipped. When there is none, the null
                // sum falls back to 0, the start of the string.
                int previousOpStartIndex = adjustedMatches
                    .OrderByDescending(om => om.Index)
                    .FirstOrDefault(om => om.Length != 0 && om.Index < regexMatch.Index)
                    ?.Index
                    + adjustedMatches
                    .OrderByDescending(om => om.Index)
                    .FirstOrDefault(om => om.Length != 0 && om.Index < regexMatch.Index)
                    ?.Length
                    ?? 0;
                // Start of the next live operator after this one that passes
                // additionalCheckForNextMatch, or the string's length when none follows.
                int nextOpIndex = adjustedMatches
                    .Where(m => m.Length != 0)
                    .OrderBy(om => om.Index)
                    .Where(additionalCheckForNextMatch)
                    .FirstOrDefault(om => om.Index > regexMatch.Index)
                    ?.Index
                    ?? evaluatedStatement.Length;
                int opEndIndex = regexMatch.Index + regexMatch.Length;
                int previousOperatorEndIndex = previousOpStartIndex;
                // Both operands keep their surrounding spaces; the evaluators trim or parse them.
                string preValue = evaluatedStatement.Substring(previousOperatorEndIndex, regexMatch.Index - previousOperatorEndIndex);
                string postValue = evaluatedStatement.Substring(opEndIndex, nextOpIndex - opEndIndex);
                string result = stringReplacement(preValue, postValue, regexMatch.Value);
                var endIndex = previousOpStartIndex + nextOpIndex - previousOpStartIndex;
                // The span from the previous operator's end to the next operator's start covers
                // pre, op and post, so one Remove and Insert replaces the whole binary expression.
                evaluatedStatement = evaluatedStatement.Remove(previousOpStartIndex, nextOpIndex - previousOpStartIndex);
                evaluatedStatement = evaluatedStatement.Insert(previousOpStartIndex, result);

                // The match is marked consumed by moving it to the result's start and emptying its
                // Value, and every later match is shifted by the change in length. In "2*3+4" the
                // span "2*3" (length 3) becomes "6", so the + moves from 3 to 1.
                var originalIndex = regexMatch.Index;
                regexMatch.Index = previousOpStartIndex;
                regexMatch.Value = "";
                adjustedMatches.Where(m => m.Index > originalIndex).ToList().ForEach(m => { m.Index += regexMatch.Index + result.Length - endIndex; });
            }
            stringReplaceResult.Result = evaluatedStatement;
            stringReplaceResult.AdjustedMatches = adjustedMatches;
            return stringReplaceResult;
        }

        /// <summary>
        /// Runs the regex on the statement and passes its matches to the overload below.
        /// </summary>
        private StringReplaceResult ReplaceMatchesInString(string statement, Regex regex, Func<MatchCollection, IEnumerable<Match>> matchFilter, Func<string, string> stringReplacement, List<IndexAdjustment> indexAdjustments = null)
        {
            return ReplaceMatchesInString(statement, regex.Matches(statement), matchFilter, stringReplacement, indexAdjustments);
        }

        /// <summary>
        /// Replaces each match with stringReplacement(match text). Match positions come from the
        /// unmodified statement, so each is moved by AdjustIndex using the length changes recorded
        /// for earlier replacements; passing in an existing indexAdjustments list carries those
        /// corrections across calls on the same text.
        /// </summary>
        private StringReplaceResult ReplaceMatchesInString(string statement, MatchCollection matches, Func<MatchCollection, IEnumerable<Match>> matchFilter, Func<string, string> stringReplacement, List<IndexAdjustment> indexAdjustments = null)
        {
            StringReplaceResult stringReplaceResult = new StringReplaceResult();
            string evaluatedStatement = statement;
            if (indexAdjustments == null)
            {
                indexAdjustments = new List<IndexAdjustment>();
            }
            IEnumerable<Match> filteredMatches =
                matchFilter == null
                ? matches.Cast<Match>().ToList()
                : matchFilter(matches);
            foreach (Match regexMatch in filteredMatches)
            {
                string replacedString = stringReplacement(regexMatch.Value);
                int index = AdjustIndex(regexMatch.Index, indexAdjustments);
                evaluatedStatement = evaluatedStatement.Remove(index, regexMatch.Length);
                evaluatedStatement = evaluatedStatement.Insert(index, replacedString);
                // NewEndIndex minus OriginalEndIndex is the length change: an 8-character match
                // such as "abc"[1] replaced by the 3-character "b" records -5.
                indexAdjustments.Add(new IndexAdjustment { StartIndex = index, OriginalEndIndex = regexMatch.Index + regexMatch.Length, NewEndIndex = regexMatch.Index + replacedString.Length });
            }
            stringReplaceResult.Result = evaluatedStatement;
            stringReplaceResult.IndexAdjustments = indexAdjustments;
            return stringReplaceResult;
        }

        /// <summary>
        /// Adds the length change of every recorded replacement that starts before index; with one
        /// earlier change of -5, an original index of 20 becomes 15.
        /// </summary>
        private int AdjustIndex(int index, List<IndexAdjustment> indexAdjustments) {
            foreach (var indexAdjustment in indexAdjustments.Where(ia => ia.StartIndex < index))
            {
                index += indexAdjustment.NewEndIndex - indexAdjustment.OriginalEndIndex;
            }
            return index;
        }

        /// <summary>
        /// Reduces every &amp;&amp; before any ||, so &amp;&amp; binds tighter. For "1==1 || 2==3
        /// &amp;&amp; 3==3" the &amp;&amp; pass turns " 2==3 " and " 3==3" into "False", leaving
        /// "1==1 ||False", and the || pass then gives "True". Each pass runs the regex on the
        /// current text, so positions are fresh.
        /// </summary>
        private string EvaluateLogicalOperations(string statement, List<DateTime> publicHolidays = null) {
            string evaluatedStatement = statement;

            Regex logicalOperationsRegex = new Regex(@"\&&|\|\|");

            evaluatedStatement = ReplaceOperationsInString(evaluatedStatement,
                logicalOperationsRegex,
                matches =>
                    matches.Where(om => om.Value == "&&"),
                (pre, post, op) =>
                {
                    // An operand that is neither a boolean text nor a comparison gives null and is
                    // treated as false.
                    return ((BoolOrEvaluate(pre, publicHolidays) ?? false) && (BoolOrEvaluate(post, publicHolidays) ?? false)).ToString();
                }).Result;

            return ReplaceOperationsInString(evaluatedStatement,
                logicalOperationsRegex,
                matches =>
                    matches.Where(om => om.Value == "||"),
                (pre, post, op) =>
                {
                    return ((BoolOrEvaluate(pre, publicHolidays) ?? false) || (BoolOrEvaluate(post, publicHolidays) ?? false)).ToString();
                }).Result;
        }

        /// <summary>
        /// Accepts a literal boolean directly; anything else must contain a comparison operator to
        /// produce a value.
        /// </summary>
        private bool? BoolOrEvaluate(string statement, List<DateTime> publicHolidays) => bool.TryParse(statement, out var result) ? result : EvaluateComparison(statement, publicHolidays);

        /// <summary>
        /// Splits at the first comparison operator, reduces each side's arithmetic and compares the
        /// results; returns null when there is no comparison operator, which lets callers tell
        /// plain values from comparisons.
        /// </summary>
        private bool? EvaluateComparison(string statement, List<DateTime> publicHolidays = null)
        {
            // Two-character operators are listed before their one-character prefixes so that at
            // the same position "<=" wins over "<" and ">=" over ">".
            Regex regex = new Regex(@"\<=|<|>=|>|==|!=");
            Match match = regex.Match(statement);
            if (!match.Success) return null;
            Comparison comparison = new Comparison {
                ComparisonOperation = match.Value switch
                {
                    "<=" => ComparisonOperation.LessThanOrEqualTo,
                    "<" => ComparisonOperation.LessThan,
                    ">=" => ComparisonOperation.GreaterThanOrEqualTo,
                    ">" => ComparisonOperation.GreaterThan,
                    "==" => ComparisonOperation.EqualTo,
                    "!=" => ComparisonOperation.NotEqualTo,
                    _ => throw new InvalidOperationException()
                }
            };
            // Only the first operator splits the text; any further comparison operator stays
            // inside Value1, where the arithmetic stage treats it as an operand boundary.
            comparison.Value0 = EvaluateOperations(statement.Substring(0, match.Index), publicHolidays);
            comparison.Value1 = EvaluateOperations(statement.Substring(match.Index + match.Length), publicHolidays);
            return EvaluateComparison(comparison);
        }

        /// <summary>
        /// Evaluates * and / left to right, then + and - left to right. Quoted strings and
        /// #timestamps# are hidden while operators are located, so a - inside a timestamp or a +
        /// inside a string is not taken as an operator.
        /// </summary>
        private string EvaluateOperations(string statement, List<DateTime> publicHolidays = null)
        {
            var evaluatedStatement = statement;

            // Each string or timestamp is overwritten by the same number of '#' characters,
            // keeping every index valid for the operator search.
            Regex stringsRegex = new Regex(@"""((.*?))""|#((.*?))#");
            foreach (Match match in stringsRegex.Matches(statement))
            {
                evaluatedStatement = evaluatedStatement.Remove(match.Index, match.Length);
                evaluatedStatement = evaluatedStatement.Insert(match.Index, new string('#', match.Length));
            }

            // =, <, > and ! are collected too; no pass below reduces them, but they bound
            // operands, so in "1+2==3" the + sees only "1" and "2".
            Regex operatorsRegex = new Regex(@"-|[\/*+=<>!]");
            var opMatches =
                operatorsRegex.Matches(evaluatedStatement).ToList().Select(match => new RegexMatch() { Index = match.Index, Value = match.Value });
            // A - counts as a sign rather than an operator when only whitespace precedes it in the
            // statement, or only whitespace separates it from the previous operator character; in
            // "-5+2" and "3*-2" it stays part of "-5" or "-2".
            opMatches = opMatches.Where(om =>
            {
                if (om.Value == "-")
                {
                    // previousOp is drawn from all operator matches, other - signs included,
                    // because the captured opMatches still refers to the unfiltered sequence while
                    // this filter runs.
                    var previousOp = opMatches.Where(m => m.Index < om.Index).OrderByDescending(m => m.Index).FirstOrDefault();
                    if (string.IsNullOrWhiteSpace(evaluatedStatement.Substring(0, om.Index)) || previousOp != null && string.IsNullOrWhiteSpace(evaluatedStatement.Substring(previousOp.Index + 1, om.Index - (previousOp.Index + 1)))) return false;
                }
                return true;
            }).ToList();

            // Puts the original strings and timestamps back; lengths never changed, so the
            // operator positions found on the masked text still apply.
            foreach (Match match in stringsRegex.Matches(statement))
            {
                evaluatedStatement = evaluatedStatement.Remove(match.Index, match.Length);
                evaluatedStatement = evaluatedStatement.Insert(match.Index, match.Value);
            }

            // First pass reduces only * and /, while + and - still bound their operands, so
            // "2+3*4" becomes "2+12".
            var result = ReplaceOperationsInString(evaluatedStatement,
                opMatches,      
                matches =>
                    matches.Where(om => om.Value == "*" || om.Value == "/"),
                (pre, post, op) =>
                {
                    var operation = new Operation
                    {
                        Operator = op == "*" ? MathsOperator.Multiplication : MathsOperator.Division,
                        Value0 = pre,
                        Value1 = post
                    };
                    return EvaluateOperation(operation, publicHolidays);
                });
            evaluatedStatement = result.Result;
            // The adjusted matches carry the shifted positions of the remaining + and - and mark
            // the reduced * and / as consumed.
            opMatches = result.AdjustedMatches;

            // Second pass reduces + and -; its final argument keeps any * or / match from ending a
            // right operand.
            result = ReplaceOperationsInString(evaluatedStatement,
                opMatches,
                matches =>
                    matches.Where(om => om.Value == "+" || om.Value == "-"),
                (pre, post, op) =>
                {
                    var operation = new Operation
                    {
                        Operator = op == "+" ? MathsOperator.Plus : MathsOperator.Minus,
                        Value0 = pre,
                        Value1 = post
                    };
                    return EvaluateOperation(operation, publicHolidays);
                },
                m => m.Value != "*" && m.Value != "/");
            evaluatedStatement = result.Result;

            return evaluatedStatement;
        }

        /// <summary>
        /// Picks the comparison kind from the operand text in this order: strings or null,
        /// booleans, timestamps, then decimals. The first branch that fits decides, so "True" ==
        /// {null} is compared as text and is false.
        /// </summary>
        private bool? EvaluateComparison(Comparison comparison)
        {
            comparison.Value0 = comparison.Value0.Trim();
            comparison.Value1 = comparison.Value1.Trim();
            // Either side being quoted or the {null} marker selects text comparison; quotes are
            // stripped and {null} becomes null, so {null} == {null} is true. Only == and != give a
            // result; every ordering operator returns false.
            if (comparison.Value0.StartsWith("\"") || comparison.Value1.StartsWith("\"") || comparison.Value0 == NullIdentifier || comparison.Value1 == NullIdentifier)
            {
                var stringValue0 = comparison.Value0.Trim(new char[] { '\"' });
                var stringValue1 = comparison.Value1.Trim(new char[] { '\"' });
                if (stringValue0 == NullIdentifier) stringValue0 = null;
                if (stringValue1 == NullIdentifier) stringValue1 = null;
                comparison.Result = comparison.ComparisonOperation switch
                {
                    ComparisonOperation.EqualTo => stringValue0 == stringValue1,
                    ComparisonOperation.NotEqualTo => stringValue0 != stringValue1,
                    _ => false
                };
            }
            else if (bool.TryParse(comparison.Value0, out _) || bool.TryParse(comparison.Value1, out _))
            {
                // Both sides are parsed once either is a boolean, so comparing True with a number
                // throws FormatException from bool.Parse.
                var boolValue0 = bool.Parse(comparison.Value0);
                var boolValue1 = bool.Parse(comparison.Value1);
                comparison.Result = comparison.ComparisonOperation switch
                {
                    ComparisonOperation.EqualTo => boolValue0 == boolValue1,
                    ComparisonOperation.NotEqualTo => boolValue0 != boolValue1,
                    _ => false,
                };
            }
            else if (comparison.Value0.StartsWith("#") || comparison.Value1.StartsWith("#"))
            {
                // Both sides must be timestamps in exactly DateFormat; a side that is not throws
                // from ParseExact.
                DateTime? dateTimeValue0 = GetDateFromString(comparison.Value0);
                DateTime? dateTimeValue1 = GetDateFromString(comparison.Value1);
                // A null date equals only another null, so == and != treat a missing value as a
                // distinct value, and any ordering comparison involving null is false.
                comparison.Result = comparison.ComparisonOperation switch
                {
                    ComparisonOperation.EqualTo => dateTimeValue0.HasValue == dateTimeValue1.HasValue ? dateTimeValue0.HasValue ? dateTimeValue0.Value == dateTimeValue1.Value : true : false,
                    ComparisonOperation.NotEqualTo => dateTimeValue0.HasValue == dateTimeValue1.HasValue ? dateTimeValue0.HasValue ? dateTimeValue0.Value != dateTimeValue1.Value : false : true,
                    ComparisonOperation.GreaterThan => dateTimeValue0.HasValue & dateTimeValue1.HasValue ? dateTimeValue0.Value > dateTimeValue1.Value : false,
                    ComparisonOperation.GreaterThanOrEqualTo => dateTimeValue0.HasValue & dateTimeValue1.HasValue ? dateTimeValue0.Value >= dateTimeValue1.Value : false,
                    ComparisonOperation.LessThan => dateTimeValue0.HasValue & dateTimeValue1.HasValue ? dateTimeValue0.Value < dateTimeValue1.Value : false,
                    ComparisonOperation.LessThanOrEqualTo => dateTimeValue0.HasValue & dateTimeValue1.HasValue ? dateTimeValue0.Value <= dateTimeValue1.Value : false,
                    _ => false,
                };
            }
            else
            {
                // Everything else must be numeric: decimal.Parse throws FormatException for other
                // text and reads numbers in the current culture.
                var decimalValue0 = decimal.Parse(comparison.Value0);
                var decimalValue1 = decimal.Parse(comparison.Value1);
                comparison.Result = comparison.ComparisonOperation switch
                {
                    ComparisonOperation.EqualTo => decimalValue0 == decimalValue1,
                    ComparisonOperation.NotEqualTo => decimalValue0 != decimalValue1,
                    ComparisonOperation.GreaterThan => decimalValue0 > decimalValue1,
                    ComparisonOperation.GreaterThanOrEqualTo => decimalValue0 >= decimalValue1,
                    ComparisonOperation.LessThan => decimalValue0 < decimalValue1,
                    ComparisonOperation.LessThanOrEqualTo => decimalValue0 <= decimalValue1,
                    _ => false,
                };
            }
            return comparison.Result;
        }

        /// <summary>
        /// Strips the # delimiters and parses exactly in DateFormat with the invariant culture;
        /// "{null}" becomes null and any other layout throws FormatException.
        /// </summary>
        private DateTime? GetDateFromString(string dateTimeAsString)
        {
            string asString = dateTimeAsString.Trim("#".ToCharArray());
            return asString == NullIdentifier ? null : (DateTime?)DateTime.ParseExact(asString, DateFormat, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Like the decimal and boolean variants below, maps both the {null} marker and unparseable
        /// text to null.
        /// </summary>
        private int? GetIntFromString(string intAsString) => intAsString == NullIdentifier ? null : int.TryParse(intAsString, out int d) ? d : (int?)null;
        private decimal? GetDecimalFromString(string decAsString) => decAsString == NullIdentifier ? null : decimal.TryParse(decAsString, out decimal d) ? d : (decimal?)null;
        private bool? GetBoolFromString(string boolAsString) => boolAsString == NullIdentifier ? null : bool.TryParse(boolAsString, out bool d) ? d : (bool?)null;

        /// <summary>
        /// Finds every {...} token once in the original statement, then lets each Variable replace
        /// the tokens starting with its VariableName and a dot; tokens for other names stay in the
        /// text. includePropertyIdentifiers decides whether strings and dates get their quote or #
        /// delimiters, and emptyStringWhenNull picks an empty text over the {null} marker for
        /// missing values.
        /// </summary>
        public string ReplaceAllPropertiesInStatement(string statement, List<Variable> objectNames, List<DateTime> publicHolidays = null, bool includePropertyIdentifiers = true, bool emptyStringWhenNull = false)
        {
            // Matches "{", one or more non-brace characters, then any number of "}"; the token
            // text, braces included, is later used verbatim with string.Replace.
            Regex propertiesRegex = new Regex(@"\{([^{}]+)\}*");
            var variables = propertiesRegex.Matches(statement).ToList().ConvertAll(m => m.Value);
            foreach (var objectToModify in objectNames)
            {
                statement = ReplaceSingleObjectPropertiesInStatement(objectToModify.Object, statement, variables, objectToModify.VariableName, publicHolidays, includePropertyIdentifiers, emptyStringWhenNull);
            }
            return statement;
        }

        /// <summary>
        /// Returns the candidates whose VariableName appears as a "{name." prefix of some token, in
        /// the order of possibleObjects.
        /// </summary>
        public List<Variable> GetListOfObjectsUsedInStatement(string statement, List<Variable> possibleObjects) {
            Regex propertiesRegex = new Regex(@"\{([^{}]+)\}*");
            var variables = propertiesRegex.Matches(statement).ToList().ConvertAll(m => m.Value);
            return possibleObjects.Where(o => variables.Any(v => v.StartsWith("{" + o.VariableName + ".")))
                .ToList();
        }

        /// <summary>
        /// Resolves this object's tokens by reflection. Strings are wrapped in quotes and dates in
        /// #, so the evaluator later recognises their types; other values such as numbers and
        /// booleans are inserted as their ToString() text.
        /// </summary>
        private string ReplaceSingleObjectPropertiesInStatement(object obj, string statement, List<string> variables, string typeIdentifier, List<DateTime> publicHolidays, bool includePropertyIdentifiers, bool emptyStringWhenNull)
        {
            var variablesForObject = variables.Where(v => v.StartsWith("{" + typeIdentifier + "."));
            foreach (string v in variablesForObject)
            {
                // Splitting keeps the separators, so "order.Created + 1d:yyyy" gives
                // ["order.Created ", "+", " 1d", ":", "yyyy"]; the first part names the property
                // and the rest is date maths and format.
                List<string> variableParts = SplitOnOperators(v.Replace("{", "").Replace("}", ""));
                string propertyIdentifier = null;
                var objectPropNameComponent = variableParts.FirstOrDefault(p => p.StartsWith(typeIdentifier));
                if (objectPropNameComponent != null)
                {
                    // Everything after the variable name and its dot is the property path, which
                    // may itself contain dots for nested properties.
                    propertyIdentifier = objectPropNameComponent.Substring(typeIdentifier.Length + 1).Trim();
                }

                object propertyValue = GetPropertyValue(obj, propertyIdentifier);
                string propertyValueAsString = propertyValue != null ? propertyValue.ToString() : null;
                if (propertyValue != null)
                {
                    if (propertyValue is string)
                    {
                        // Wrapping the token first and then replacing the token itself leaves the
                        // value between the delimiters: {x.Name} becomes "{x.Name}" and then
                        // "abc".
                        string delimiter = includePropertyIdentifiers ? "\"" : "";
                        statement = statement.Replace(v, delimiter + v + delimiter);
                    }
                    else if (propertyValue is DateTime)
                    {
                        DateTime dateTime = (DateTime)propertyValue;
                        string dateFormat = DateFormat;
                        string delimiter = includePropertyIdentifiers ? "#" : "";
                        // More than one part means date maths or a :format follow the property.
                        if (variableParts.Count > 1)
                        {
                            var propertyIndex = variableParts.FindIndex(p => p.StartsWith(typeIdentifier));
                            // Cutting off the format also removes it from variableParts, so only
                            // maths remains; joining reassembles formats containing separators, so
                            // "yyyy-MM-dd" survives its split on -.
                            dateFormat = ExtractAndRemoveDateFormatFromPropertyOrVariable(variableParts);
                            // The parts after the property, such as ["+", " 1d"], join to "+ 1d"
                            // for ApplyDateMathsToDate.
                            var datePropertyComponents = variableParts.GetRange(propertyIndex + 1, variableParts.Count - propertyIndex - 1);
                            string statementAddition = string.Join("", datePropertyComponents);
                            dateTime = ApplyDateMathsToDate(dateTime, statementAddition, publicHolidays);
                        }
                        statement = statement.Replace(v, delimiter + v + delimiter);
                        // The shifted date in the chosen format, not the property's own
                        // ToString(), becomes the replacement text.
                        propertyValueAsString = dateTime.ToString(dateFormat);
                    }
                }
                // string.Replace changes every occurrence, so a token listed twice is fully
                // handled by its first pass. A null value, including one from an unknown property
                // path, yields the {null} marker or an empty text.
                statement = statement.Replace(v, propertyValueAsString ?? (emptyStringWhenNull ? "" : NullIdentifier));
            }
            return statement;
        }

        /// <summary>
        /// The capture group makes Regex.Split return the separators +, -, *, / and : as their own
        /// elements between the pieces.
        /// </summary>
        private List<string> SplitOnOperators(string input) => new Regex(@"([\+\-\*\/:])").Split(input).ToList();

        /// <summary>
        /// Follows a dotted path one segment at a time, splitting at the first dot, so "A.B.C"
        /// reads A and then B.C on its value. A null source, null name or missing public property
        /// gives null; a string source answers "Value" with itself.
        /// </summary>
        private static object GetPropertyValue(object src, string propertyName)
        {
            if (src == null) return null;
            if (propertyName == null) return null;

            if (propertyName.Contains("."))
            {
                var pathParts = propertyName.Split(new char[] { '.' }, 2);
                return GetPropertyValue(GetPropertyValue(src, pathParts[0]), pathParts[1]);
            }
            if (src is string && propertyName == "Value")
            {
                return src;
            }
            return src.GetType().GetProperty(propertyName)?.GetValue(src, null);
        }

        /// <summary>
        /// Converts the text to the property's declared type with the Get*FromString helpers and
        /// assigns it, so unparseable text and the {null} marker become null. Null inputs and
        /// unknown properties are ignored; any other property type receives the text with its
        /// surrounding quotes removed.
        /// </summary>
        private void SetPropertyValue(object obj, string propertyName, string valueAsString)
        {
            if (obj == null || propertyName == null) return;

            var property = obj.GetType().GetProperty(propertyName);
            if (property == null) return;

            if (property.PropertyType == typeof(DateTime?))
            {
                DateTime? dateValue = GetDateFromString(valueAsString);
                property?.SetValue(obj, dateValue);
            }
            else if (property.PropertyType == typeof(DateTime))
            {
                DateTime? dateValue = GetDateFromString(valueAsString);
                property?.SetValue(obj, dateValue);
            }
            else if (property.PropertyType == typeof(int?))
            {
                int? intValue = GetIntFromString(valueAsString);
                property?.SetValue(obj, intValue);
            }
            else if (property.PropertyType == typeof(int))
            {
                int? intValue = GetIntFromString(valueAsString);
                property?.SetValue(obj, intValue);
            }
            else if (property.PropertyType == typeof(decimal?))
            {
                decimal? decValue = GetDecimalFromString(valueAsString);
                property?.SetValue(obj, decValue);
            }
            else if (property.PropertyType == typeof(decimal))
            {
                decimal? decValue = GetDecimalFromString(valueAsString);
                property?.SetValue(obj, decValue);
            }
            else if (property.PropertyType == typeof(bool?))
            {
                var boolValue = GetBoolFromString(valueAsString);
                property?.SetValue(obj, boolValue);
            }
            else if (property.PropertyType == typeof(bool))
            {
                var boolValue = GetBoolFromString(valueAsString);
                property?.SetValue(obj, boolValue);
            }
            else
            {
                property?.SetValue(obj, valueAsString.Trim(new char[] { '\"' }));
            }
        }

        /// <summary>
        /// Scans {...} tokens left to right and replaces those naming a built-in clock value
        /// (today, now and their utc forms) with a timestamp after applying any date maths and
        /// :format inside the token, so "{today + 1d}" becomes the next day's midnight, #-wrapped
        /// when includePropertyIdentifiers is set. Other tokens, such as object placeholders or
        /// {null}, are left as they are.
        /// </summary>
        public string ReplaceVariablesInStatement(string statement, List<DateTime> publicHolidays, bool includePropertyIdentifiers = true)
        {
            var lastIndex = statement.IndexOf("{");
            while (lastIndex >= 0)
            {
                var nextIndex = statement.IndexOf("}", lastIndex);
                // An opening brace with no closing one ends the scan.
                if (nextIndex < 0)
                {
                    break;
                }

                string baseProperty = statement.Substring(lastIndex + 1, nextIndex - lastIndex - 1);
                string newVariable = null;
                string delimiter = includePropertyIdentifiers ? "#" : "";
                // The utc forms are checked before their shorter prefixes, or "today utc" would
                // match today and take the local date. today uses the date at midnight, now the
                // full current time.
                if (baseProperty.StartsWith(TodayUtcIdentifier))
                {
                    DateTime dateValue = GetDateValueForVariable(DateTime.UtcNow.Date, baseProperty, TodayUtcIdentifier, publicHolidays);
                    newVariable = delimiter + dateValue.ToString(ExtractAndRemoveDateFormatFromPropertyOrVariable(baseProperty)) + delimiter;
                }
                else if (baseProperty.StartsWith(TodayIdentifier))
                {
                    DateTime dateValue = GetDateValueForVariable(DateTime.Now.Date, baseProperty, TodayIdentifier, publicHolidays);
                    newVariable = delimiter + dateValue.ToString(ExtractAndRemoveDateFormatFromPropertyOrVariable(baseProperty)) + delimiter;
                }
                else if (baseProperty.StartsWith(NowUtcIdentifier))
                {
                    DateTime dateValue = GetDateValueForVariable(DateTime.UtcNow, baseProperty, NowUtcIdentifier, publicHolidays);
                    newVariable = delimiter + dateValue.ToString(ExtractAndRemoveDateFormatFromPropertyOrVariable(baseProperty)) + delimiter;
                }
                else if (baseProperty.StartsWith(NowIdentifier))
                {
                    DateTime dateValue = GetDateValueForVariable(DateTime.Now, baseProperty, NowIdentifier, publicHolidays);
                    newVariable = delimiter + dateValue.ToString(ExtractAndRemoveDateFormatFromPropertyOrVariable(baseProperty)) + delimiter;
                }
                if (newVariable != null)
                {
                    // Every identical token is replaced at once.
                    statement = statement.Replace("{" + baseProperty + "}", newVariable);
                    // Searching resumes after the inserted value so its text is not rescanned for
                    // tokens.
                    nextIndex = statement.IndexOf(newVariable, lastIndex) + newVariable.Length;
                }
                // For an unrecognised token nextIndex is still its closing brace, so the scan
                // moves past it.
                lastIndex = statement.IndexOf("{", nextIndex);
            }
            return statement;
        }

        /// <summary>
        /// Works on a throwaway split of the text, so only the returned format matters here.
        /// </summary>
        private string ExtractAndRemoveDateFormatFromPropertyOrVariable(string propertyOrVariable) => ExtractAndRemoveDateFormatFromPropertyOrVariable(SplitOnOperators(propertyOrVariable.Replace("{", "").Replace("}", "")));

        /// <summary>
        /// Finds the ":" separator and joins everything after it as the format, defaulting to
        /// DateFormat. The separator and format are removed from the caller's list, so later code
        /// sees only the property and its maths; a ":" in first place is not treated as a format.
        /// </summary>
        private string ExtractAndRemoveDateFormatFromPropertyOrVariable(List<string> variableParts) {
            string dateFormat = DateFormat;
            if (variableParts.Count > 1)
            {
                var dateFormatIndex = variableParts.FindIndex(p => p.StartsWith(":"));
                if (dateFormatIndex > 0)
                {
                    dateFormat = string.Join("", variableParts.GetRange(dateFormatIndex + 1, variableParts.Count - dateFormatIndex - 1));
                    variableParts.RemoveRange(dateFormatIndex, variableParts.Count - dateFormatIndex);
                }
            }
            return dateFormat;
        }

        /// <summary>
        /// Removes the identifier text, e.g. "today" from "today + 2d", and applies the remainder
        /// as date maths; an empty remainder returns the date unchanged.
        /// </summary>
        private DateTime GetDateValueForVariable(DateTime date, string variable, string identifier, List<DateTime> publicHolidays)
        {
            string mathsStatement = variable.Replace(identifier, "");
            if (!string.IsNullOrWhiteSpace(mathsStatement))
            {
                date = ApplyDateMathsToDate(date, mathsStatement, publicHolidays);
            }

            return date;
        }

        /// <summary>
        /// Applies signed amounts in order. Each part's suffix picks the unit: M months, bd
        /// business days, d days, h hours, m minutes, s seconds, y years, or a tz(...) zone shift;
        /// parts starting with ":" are formats and are skipped. "+ 2d - 3h" moves two days forward
        /// and three hours back. Amounts are parsed as decimals and truncated to whole units; parts
        /// that do not parse change nothing.
        /// </summary>
        private DateTime ApplyDateMathsToDate(DateTime date, string statement, List<DateTime> publicHolidays)
        {
            // The lookahead splits before each +, - or : while keeping the sign on its part; empty
            // pieces are dropped.
            foreach (string part in Regex.Split(statement, "(?=[\\+\\-:])").Where(s => s != ""))
            {
                var partWithoutSpaces = part.Replace(" ", "");
                if (partWithoutSpaces.StartsWith(":"))
                {
                    continue;
                }
                else if (partWithoutSpaces.EndsWith("M"))
                {
                    // Only uppercase M means months; lowercase m is minutes further down.
                    if (decimal.TryParse(partWithoutSpaces.TrimEnd(new char[] { 'M' }), out decimal value))
                    {
                        date = date.AddMonths((int)value);
                    }
                }
                else if (partWithoutSpaces.EndsWith("bd"))
                {
                    //bd Business days
                    if (int.TryParse(partWithoutSpaces.Replace("bd", ""), out int value))
                    {
                        // Moves the date by value working days, skipping Saturdays, Sundays and
                        // publicHolidays entries, which match only without a time of day since
                        // they are compared with day.Date. negater is the direction, +1 or -1,
                        // with zero counting as forward. Without holidays, 3bd from a Thursday: 3
                        // normal days, start stays Thursday, Thursday to Sunday holds 2 weekend
                        // days, so value becomes 5 and the date lands on Tuesday.
                        var negater = value == 0 ? 1 : value / Math.Abs(value);
                        Func<DateTime, DateTime, bool> dateAIsFurtherOrEqual;
                        Func<DateTime, DateTime, bool> dateAIsCloserOrEqual;
                        if (value >= 0)
                        {
                            dateAIsFurtherOrEqual = (dateA, dateB) => dateA >= dateB;
                            dateAIsCloserOrEqual = (dateA, dateB) => dateA <= dateB;
                        }
                        else
                        {
                            dateAIsFurtherOrEqual = (dateA, dateB) => dateA <= dateB;
                            dateAIsCloserOrEqual = (dateA, dateB) => dateA >= dateB;
                        }

                        // Rough calendar span for value working days, seven per full week plus the
                        // remainder; integer division and % keep the sign, so 7 gives 9 and -7
                        // gives -9.
                        int amountInNormalDays = (value / 5) * 7 + value % 5;
                        // daysToCheck starts at the date and steps one day at a time in the
                        // direction of travel, covering that span plus a week; every entry keeps
                        // the original time of day.
                        int amountInDaysToCheck = 7 + negater * amountInNormalDays;
                        var daysToCheck = Enumerable.Range(0, amountInDaysToCheck).Select(addDays => date.AddDays(negater * addDays)).ToList();
                        // A start on a weekend or holiday is first moved to the nearest working
                        // day in the direction of travel.
                        date = daysToCheck
                            .FirstOrDefault(day => day.DayOfWeek != DayOfWeek.Sunday && day.DayOfWeek != DayOfWeek.Saturday && (publicHolidays == null || !publicHolidays.Contains(day.Date)));
                        // Counts non-working days from the new start through the rough end; the
                        // target is pushed out by that many days.
                        var extraDays = daysToCheck
                            .Count(day => dateAIsFurtherOrEqual(day, date) &&
                                        dateAIsCloserOrEqual(day, date.AddDays(amountInNormalDays)) &&
                                        (day.DayOfWeek == DayOfWeek.Sunday || day.DayOfWeek == DayOfWeek.Saturday || (publicHolidays?.Contains(day.Date) ?? false)));
                        value += negater * extraDays;
                        date = date.AddDays(value);
                        // If the target is itself a non-working day, it moves on to the next
                        // working day in the window.
                        date = daysToCheck.FirstOrDefault(day => dateAIsFurtherOrEqual(day, date) && day.DayOfWeek != DayOfWeek.Sunday && day.DayOfWeek != DayOfWeek.Saturday && (publicHolidays == null || !publicHolidays.Contains(day.Date)));
                    }
                }
                else if (partWithoutSpaces.EndsWith("d"))
                {
                    // bd is handled above because it also ends in d.
                    if (decimal.TryParse(partWithoutSpaces.TrimEnd(new char[] { 'd' }), out decimal value))
                    {
                        date = date + new TimeSpan((int)value, 0, 0, 0);
                    }
                }
                else if (partWithoutSpaces.EndsWith("h"))
                {
                    if (decimal.TryParse(partWithoutSpaces.TrimEnd(new char[] { 'h' }), out decimal value))
                    {
                        date = date + new TimeSpan((int)value, 0, 0);
                    }
                }
                else if (partWithoutSpaces.EndsWith("m"))
                {
                    if (decimal.TryParse(partWithoutSpaces.TrimEnd(new char[] { 'm' }), out decimal value))
                    {
                        date = date + new TimeSpan(0, (int)value, 0);
                    }
                }
                else if (partWithoutSpaces.EndsWith("s"))
                {
                    if (decimal.TryParse(partWithoutSpaces.TrimEnd(new char[] { 's' }), out decimal value))
                    {
                        date = date + new TimeSpan(0, 0, (int)value);
                    }
                }
                else if (partWithoutSpaces.EndsWith("y"))
                {
                    if (decimal.TryParse(partWithoutSpaces.TrimEnd(new char[] { 'y' }), out decimal value))
                    {
                        date = date.AddYears((int)value);
                    }
                }
                else if (partWithoutSpaces.Length > 1 && partWithoutSpaces.Substring(1).StartsWith("tz"))
                {
                    // A part such as "+tz(ID)" or "- tz(ID)": the ID is taken from the unstripped
                    // part between the first "(" and last ")", so spaces inside it are kept. An ID
                    // containing +, - or : has already been split apart above, leaving no ")" in
                    // this piece, so nothing is applied.
                    int tzOpenerIndex = part.IndexOf("(");
                    int tzCloserIndex = part.LastIndexOf(")");
                    if (tzOpenerIndex >= 0 && tzCloserIndex >= 0)
                    {
                        // FindSystemTimeZoneById throws TimeZoneNotFoundException when the system
                        // knows no such ID.
                        var tz = TimeZoneInfo.FindSystemTimeZoneById(part.Substring(tzOpenerIndex + 1, tzCloserIndex - tzOpenerIndex - 1));
                        if (partWithoutSpaces.StartsWith("+"))
                        {
                            // + adds the zone's offset for this date, turning a UTC time into that
                            // zone's local time; while the result falls in a gap skipped by a
                            // daylight-saving change, it moves forward one hour at a time.
                            date = date + tz.GetUtcOffset(date);
                            while (tz.IsInvalidTime(date))
                            {
                                date = date.AddHours(1.0);
                            }
                        }
                        else
                        {
                            // - subtracts the offset, going from the zone's local time back to
                            // UTC, with no gap adjustment.
                            date = date - tz.GetUtcOffset(date);
                        }
                    }
                }
            }
            return date;
        }

        /// <summary>
        /// Text marker for a missing value: written into statements in place of null properties and
        /// turned back into null by the comparison and parsing helpers.
        /// </summary>
        public const string NullIdentifier = "{null}";
        public const string DateIdentifier = "#";
        /// <summary>
        /// These are matched as prefixes of a token's content, so maths and a format may follow, as
        /// in {now utc + 1h}.
        /// </summary>
        public const string TodayIdentifier = "today";
        public const string TodayUtcIdentifier = "today utc";
        public const string NowIdentifier = "now";
        public const string NowUtcIdentifier = "now utc";
        /// <summary>
        /// Default layout for timestamps written into statements, and the only layout
        /// GetDateFromString reads back.
        /// </summary>
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// Replaces a quoted text followed by [index] with the single character at that position,
        /// also quoted: "abc"[0] gives "a", and "abc"[^1] counts from the end and gives "c". The
        /// quoted text may not contain a double quote.
        /// </summary>
        private string ReplaceStringsWithChars(string statement)
        {
            Regex regex = new Regex(@"""(([^""]*?))""\[((.*?))\]");
            return ReplaceMatchesInString(statement, regex, null, matchString => {
                var quoteIndex = matchString.LastIndexOf("\"");
                string quotedText = matchString.Substring(0, quoteIndex + 1);
                string indexText = matchString.Substring(quoteIndex + 1).Trim('[', ']');
                if (indexText.StartsWith("^"))
                {
                    indexText = indexText.TrimStart('^');
                    int index;
                    string trimmed = quotedText.Trim(new char[] { '"' });
                    // The ^ form is bounds-checked: an index of 0 or past the length leaves the
                    // match unchanged.
                    if (int.TryParse(indexText, out index) && index > 0 && index <= trimmed.Length)
                    {
                        return string.Format("\"{0}\"", trimmed[trimmed.Length - index]);
                    }
                }
                else
                {
                    int index;
                    if (int.TryParse(indexText, out index))
                    {
                        // The plain form indexes directly, so a position outside the text throws
                        // IndexOutOfRangeException; a non-numeric index leaves the match
                        // unchanged.
                        return string.Format("\"{0}\"", quotedText.Trim(new char[] { '"' })[index]);
                    }
                }
                return matchString;
            }).Result;
        }

        /// <summary>
        /// Result is the rewritten text; ReplaceMatchesInString fills IndexAdjustments and
        /// ReplaceOperationsInString fills AdjustedMatches, leaving the other null.
        /// </summary>
        private class StringReplaceResult
        {
            public List<IndexAdjustment> IndexAdjustments { get; set; }
            public List<RegexMatch> AdjustedMatches { get; set; }
            public string Result { get; set; }
        }

        /// <summary>
        /// One replacement made by ReplaceMatchesInString; AdjustIndex uses NewEndIndex minus
        /// OriginalEndIndex as its length change.
        /// </summary>
        private class IndexAdjustment
        {
            public int StartIndex { get; set; }
            public int OriginalEndIndex { get; set; }
            public int NewEndIndex { get; set; }
        }

        /// <summary>
        /// Mutable copy of a regex match whose Index can be shifted as the text is rewritten.
        /// </summary>
        private class RegexMatch {
            public int Index { get; set; }
            /// <summary>
            /// Derived from Value, so setting Value to an empty string gives Length 0, which marks
            /// an operator as consumed.
            /// </summary>
            public int Length => this.Value.Length;
            public string Value { get; set; }
        }

        /// <summary>
        /// Handles an assignment such as "{this.Total} = 42;": the property name lies between
        /// "{this." and the next "}", and the value is everything after the first "=" with
        /// semicolons removed, here "42". The value is not evaluated, so it must already be a
        /// literal; a statement missing any of these parts changes nothing.
        /// </summary>
        public void SetPropertyFromStatement(object objectWithProperty, string actionStatement)
        {
            // 6 is the length of "{this."; when that text is absent IndexOf returns -1, giving 5,
            // which the check below catches.
            int startIndex = actionStatement.IndexOf("{this.") + 6;
            if (startIndex < 6)
            {
                return;
            }
            int nextIndex = actionStatement.IndexOf("}", startIndex);
            if (nextIndex < 0)
            {
                return;
            }
            string propertyName = actionStatement.Substring(startIndex, nextIndex - startIndex);
            int equalsIndex = actionStatement.IndexOf("=");
            if (equalsIndex < 0)
            {
                return;
            }
            string valueStatement = actionStatement.Substring(equalsIndex + 1).Replace(";", "").Trim();

            SetPropertyValue(objectWithProperty, propertyName, valueStatement);
        }

        /// <summary>
        /// Picks the operand kind: a #-wrapped left side means date maths, a quote on either side
        /// means string joining, anything else is numeric.
        /// </summary>
        private string EvaluateOperation(Operation operation, List<DateTime> publicHolidays)
        {
            if (operation.Value0.Trim().StartsWith("#"))
            {
                return EvaluateDateOperation(operation, publicHolidays);
            }
            if (operation.Value0.Trim().StartsWith("\"") || operation.Value1.Trim().StartsWith("\""))
            {
                return EvaluateStringOperation(operation);
            }
            return EvaluateNumericOperation(operation);
        }

        /// <summary>
        /// When the left side parses as a date, the right operand prefixed with the operator is
        /// applied by ApplyDateMathsToDate, so a timestamp plus "2d" yields the shifted timestamp
        /// re-wrapped in # in DateFormat; * or / throw NotSupportedException. Otherwise Result is
        /// returned as it was.
        /// </summary>
        private string EvaluateDateOperation(Operation operation, List<DateTime> publicHolidays)
        {
            if (operation.Value0.Trim().StartsWith("#") && DateTime.TryParse(operation.Value0, out DateTime date0))
            {
                operation.Result = operation.Operator switch
                {
                    MathsOperator.Plus => "#" + ApplyDateMathsToDate(date0, "+ " + operation.Value1, publicHolidays).ToString(DateFormat) + "#",
                    MathsOperator.Minus => "#" + ApplyDateMathsToDate(date0, "- " + operation.Value1, publicHolidays).ToString(DateFormat) + "#",
                    _ => throw new NotSupportedException(),
                };
            }
            return operation.Result;
        }

        /// <summary>
        /// Decimal arithmetic on both operands; division by zero yields 0 instead of throwing, so
        /// "5/0" gives "0". If either side does not parse, Result is returned as it was.
        /// </summary>
        private string EvaluateNumericOperation(Operation operation)
        {
            if (decimal.TryParse(operation.Value0, out decimal number0) && decimal.TryParse(operation.Value1, out decimal number1))
            {
                operation.Result = operation.Operator switch
                {
                    MathsOperator.Plus => (number0 + number1).ToString(),
                    MathsOperator.Minus => (number0 - number1).ToString(),
                    MathsOperator.Multiplication => (number0 * number1).ToString(),
                    MathsOperator.Division => (number1 == Decimal.Zero ? Decimal.Zero : (number0 / number1)).ToString(),
                    _ => throw new NotSupportedException(),
                };
            }
            return operation.Result;
        }

        /// <summary>
        /// Only + is supported, joining by dropping the left side's closing quote and the right
        /// side's opening quote, so "ab" + "cd" gives "abcd" in one pair of quotes.
        /// </summary>
        private string EvaluateStringOperation(Operation operation)
        {
            if (operation.Operator != MathsOperator.Plus)
            {
                throw new NotSupportedException();
            };
            return operation.Value0.Trim().TrimEnd(new char[] { '"' }) + operation.Value1.Trim().TrimStart(new char[] { '"' });
        }
    }
}
