/*
 * Checks Formuler.Evaluate: a formula, an out result and a callback that turns variable names into
 * values. A bad formula returns false, leaves a null value and logs an error ending with the
 * formula.
 */
using AleProjects.AleLexer.AleParser;
using Xunit;

namespace Game.Tests
{
    public class FormulerTests
    {
        [Fact]
        public void EvaluatesAnExpressionWithVariablesFromTheCallback()
        {
            Isolated.Run(EvaluateBody);
        }

        private static void EvaluateBody()
        {
            Boot.Start();
            AleTermResult result;
            // With gold 10 and level 3: (10 + 5) * 3 - 1 = 44.
            Assert.True(Formuler.Instance.Evaluate("(gold + 5) * level - 1", out result,
                name => name == "gold" ? 10L : name == "level" ? (object)3L : null));
            Assert.Equal(44L, result.Value);
        }

        [Fact]
        public void ABadFormulaIsLoggedAndGivesNoValue()
        {
            Isolated.Run(BadFormulaBody);
        }

        private static void BadFormulaBody()
        {
            var boot = Boot.Start();
            AleTermResult result;

            // Not an expression: the parser's error.
            Assert.False(Formuler.Instance.Evaluate("2 * (3 +", out result, name => 1L));
            Assert.Null(result.Value);
            AssertLoggedError(boot, "2 * (3 +");

            // A variable that the callback doesn't know, or a call with no callback: the evaluation's error.
            Assert.False(Formuler.Instance.Evaluate("gold + bonus", out result, name => name == "gold" ? (object)1L : null));
            Assert.Null(result.Value);
            AssertLoggedError(boot, "gold + bonus");
            // With no callback, even a name that resolved before fails.
            Assert.False(Formuler.Instance.Evaluate("gold", out result));
            AssertLoggedError(boot, "gold");
        }

        private static void AssertLoggedError(Boot boot, string formula)
        {
            // Boot records each log line as type plus ': ' plus message, so an error line starts
            // with 'Error: '.
            Assert.Contains(boot.Log, line => line.StartsWith("Error: ") && line.EndsWith(" in formula: " + formula));
        }
    }
}
