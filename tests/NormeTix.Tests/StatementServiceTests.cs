/*
 * Exercises the statement service end to end: arithmetic and string evaluation, boolean comparison
 * and combination, date arithmetic over weekends and a holiday list, substitution of object
 * properties into statements, setting a property from an assignment statement, and the exception
 * types thrown for unsupported input. Most tests pass the statement straight to the service. The
 * variable-based tests first wrap plain objects in Variable instances named by the placeholder
 * prefix. The calculated-field test chains three calls: it finds the objects a statement uses,
 * substitutes their properties, then evaluates the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Statements.Models;
using Statements.Services;
using Xunit;

namespace NormeTix.Tests
{
    public class StatementServiceTests
    {
        /// <summary>
        /// Stands in for an answered question; a null CustomNumber models an unanswered one.
        /// </summary>
        public class Question
        {
            public decimal? CustomNumber { get; set; }
        }

        /// <summary>
        /// Covers one property per type the service formats or parses, plus a nested Parent so
        /// dotted paths such as t.Parent.Count can be resolved.
        /// </summary>
        public class Target
        {
            public string Name { get; set; }
            public int Count { get; set; }
            public decimal? Amount { get; set; }
            public bool Flag { get; set; }
            public DateTime? Due { get; set; }
            public Target Parent { get; set; }
        }

        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own service.
        /// </summary>
        private readonly IStatementService _service = new StatementService();
        /// <summary>
        /// Shared by the date tests: "bd" steps skip this one listed holiday as well as weekends.
        /// </summary>
        private static readonly List<DateTime> Holidays = new List<DateTime> { new DateTime(2020, 12, 25) };

        [Fact]
        public void CalculatedField_SubstitutesTheQuestionsItUsesAndEvaluates()
        {
            // As TaskViewModel.EvaluateValueExpression: questions named by TaskID, unanswered ones count as 0.
            const string expression = "({101.CustomNumber}-{102.CustomNumber})*2+{103.CustomNumber}";
            // Entry 104 is never named in the expression, so it must be left out of the variables
            // found below.
            var questions = new Dictionary<int, Question>
            {
                [101] = new Question { CustomNumber = 10 },
                [102] = new Question { CustomNumber = 3 },
                [103] = new Question(),
                [104] = new Question { CustomNumber = 99 },
            };

            // Variables are named by the dictionary key, so {101.CustomNumber} is resolved against
            // the question stored under 101.
            var variables = _service.GetListOfObjectsUsedInStatement(expression,
                questions.Select(q => new Variable { Object = q.Value, VariableName = q.Key.ToString() }).ToList());
            // The unanswered question renders as {null}, and the replace turns it into 0. Traced:
            // (10-3)*2+0 gives 14.
            string calculation = _service.ReplaceAllPropertiesInStatement(expression, variables).Replace("{null}", "0");

            Assert.Equal(new[] { "101", "102", "103" }, variables.Select(v => v.VariableName));
            Assert.Equal("14", _service.EvaluateStatement(calculation));
        }

        /// <summary>
        /// Division by zero yields "0" rather than throwing. String results keep their quotes, and
        /// ^1 indexes from the end.
        /// </summary>
        [Theory]
        [InlineData("1+2*3", "7")]
        [InlineData("10-2-3", "5")]
        [InlineData("8/2/2", "2")]
        [InlineData("2*3-4", "2")]
        [InlineData("-2*3", "-6")]
        [InlineData("2*-3", "-6")]
        [InlineData("3 - -2", "5")]
        [InlineData("7/0", "0")]
        [InlineData("(1+2)*3", "9")]
        [InlineData("((1+2)*(3+1))", "12")]
        [InlineData("\"ab\"+\"cd\"", "\"abcd\"")]
        [InlineData("\"abc\"[1]", "\"b\"")]
        [InlineData("\"abc\"[^1]", "\"c\"")]
        public void EvaluateStatement_AppliesPrecedenceBracketsAndStringRules(string statement, string expected)
        {
            Assert.Equal(expected, _service.EvaluateStatement(statement));
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||: the first mixed case is false || (true &amp;&amp;
        /// false), which is false. A bare word ("abc") or a non-boolean result ("1+1") evaluates to
        /// false rather than throwing.
        /// </summary>
        [Theory]
        [InlineData("2+3>4", true)]
        [InlineData("2 > 1+1", false)]
        [InlineData("1+1 >= 2", true)]
        [InlineData("1+1 != 3", true)]
        [InlineData("5 > -1", true)]
        [InlineData("1.50 == 1.5", true)]
        [InlineData("\"a\"==\"a\"", true)]
        [InlineData("\"x\" > \"a\"", false)]
        [InlineData("{null}=={null}", true)]
        [InlineData("{null}!=\"a\"", true)]
        [InlineData("true != false", true)]
        [InlineData("(1<2) == (2<3)", true)]
        [InlineData("1==2 || 2==2 && 3==4", false)]
        [InlineData("true && false || true", true)]
        [InlineData("(1==1 || 1==2) && 2==3", false)]
        [InlineData("1==1 && abc", false)]
        [InlineData("1+1", false)]
        public void EvaluateStatementAsBool_ComparesAndCombines(string statement, bool expected)
        {
            Assert.Equal(expected, _service.EvaluateStatementAsBool(statement));
        }

        /// <summary>
        /// One "bd" crosses the weekend and the listed holiday in both directions, and tz(Japan)
        /// shifts the time by nine hours. Each case must still hold inside brackets or combined
        /// with &amp;&amp;.
        /// </summary>
        [Theory]
        [InlineData("#2020-01-01 00:00:00.000# < #2020-01-02 00:00:00.000#")]
        [InlineData("#2020-01-10 00:00:00.000# - 1d == #2020-01-09 00:00:00.000#")]
        [InlineData("#2020-12-24 00:00:00.000# + 1bd == #2020-12-28 00:00:00.000#")]
        [InlineData("#2020-12-28 00:00:00.000# - 1bd == #2020-12-24 00:00:00.000#")]
        [InlineData("(#2020-12-24 00:00:00.000# + 1bd) == #2020-12-28 00:00:00.000#")]
        [InlineData("#2020-12-24 00:00:00.000# + 1bd == #2020-12-28 00:00:00.000# && true")]
        [InlineData("(1+1)==2 && #2020-01-01 00:00:00.000#+tz(Japan)==#2020-01-01 09:00:00.000#")]
        public void EvaluateStatementAsBool_DoesDateMathsSkippingWeekendsAndHolidays(string statement)
        {
            Assert.True(_service.EvaluateStatementAsBool(statement, Holidays));
        }

        /// <summary>
        /// Date arithmetic may sit inside the braces or follow them, and gives the same result
        /// either way.
        /// </summary>
        [Theory]
        [InlineData("{t.Due} + 1bd == #2020-12-28 00:00:00.000#")]
        [InlineData("{t.Due+1bd} == #2020-12-28 00:00:00.000#")]
        [InlineData("{t.Name} == \"Pit\" && {t.Parent.Count} > 2")]
        public void EvaluateStatementAsBoolWithVariables_UsesPropertiesAndHolidays(string statement)
        {
            var target = new Target { Name = "Pit", Due = new DateTime(2020, 12, 24), Parent = new Target { Count = 3 } };

            Assert.True(_service.EvaluateStatementAsBoolWithVariables(statement, new List<Variable> { new Variable { Object = target, VariableName = "t" } }, Holidays));
        }

        /// <summary>
        /// With identifiers on, strings gain quotes and dates gain # marks. A format after the
        /// colon is applied to the value. A null shows as {null}, or as nothing when emptyWhenNull
        /// is set.
        /// </summary>
        [Theory]
        [InlineData("{t.Name}", true, false, "\"Pit\"")]
        [InlineData("{t.Name}", false, false, "Pit")]
        [InlineData("{t.Due+2h}", true, false, "#2020-01-01 02:00:00.000#")]
        [InlineData("{t.Due:yyyy-MM-dd}", false, false, "2020-01-01")]
        [InlineData("{t.Amount}", true, false, "{null}")]
        [InlineData("{t.Amount}", true, true, "")]
        public void ReplaceAllPropertiesInStatement_FormatsEachPropertyType(string statement, bool includeIdentifiers, bool emptyWhenNull, string expected)
        {
            var target = new Target { Name = "Pit", Due = new DateTime(2020, 1, 1) };

            Assert.Equal(expected, _service.ReplaceAllPropertiesInStatement(statement, new List<Variable> { new Variable { Object = target, VariableName = "t" } }, null, includeIdentifiers, emptyWhenNull));
        }

        [Fact]
        public void SetPropertyFromStatement_ParsesTheValueForThePropertyType()
        {
            // Amount starts non-null so that the {null} assignment is shown to clear it.
            var target = new Target { Amount = 1 };

            // The trailing semicolon is tolerated.
            _service.SetPropertyFromStatement(target, "{this.Name} = \"Pit\";");
            _service.SetPropertyFromStatement(target, "{this.Count} = 5");
            _service.SetPropertyFromStatement(target, "{this.Flag} = true");
            _service.SetPropertyFromStatement(target, "{this.Due} = #2020-01-02 00:00:00.000#");
            _service.SetPropertyFromStatement(target, "{this.Amount} = {null}");
            // This form has no {this.} placeholder, so it must leave Name unchanged, as the
            // assertion below checks.
            _service.SetPropertyFromStatement(target, "Name = \"Other\"");

            Assert.Equal("Pit", target.Name);
            Assert.Equal(5, target.Count);
            Assert.True(target.Flag);
            Assert.Equal(new DateTime(2020, 1, 2), target.Due);
            Assert.Null(target.Amount);
        }

        /// <summary>
        /// Strings and dates reject unsupported operators, malformed operands give FormatException,
        /// and an index past the end of a string throws IndexOutOfRangeException.
        /// </summary>
        [Theory]
        [InlineData("\"a\"-\"b\"", typeof(NotSupportedException))]
        [InlineData("#2020-01-01 00:00:00.000# * 2", typeof(NotSupportedException))]
        [InlineData("abc > 1", typeof(FormatException))]
        [InlineData("true == 1", typeof(FormatException))]
        [InlineData("#2020/01/01# == #2020-01-01 00:00:00.000#", typeof(FormatException))]
        [InlineData("\"abc\"[5]", typeof(IndexOutOfRangeException))]
        public void EvaluateStatement_ThrowsForUnsupportedStatements(string statement, Type exceptionType)
        {
            Assert.Throws(exceptionType, () => _service.EvaluateStatement(statement));
        }
    }
}
