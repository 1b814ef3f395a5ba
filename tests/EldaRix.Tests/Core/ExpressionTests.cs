/*
 * Checks two infix parsers. Expression turns text into postfix, binds variables by name and
 * evaluates. C16xExpression turns C16x operand text into typed postfix tokens. Both throw from
 * FromInfixString on bad input, and both accept trailing whitespace.
 */
using System;
using System.Linq;
using EldaRix.CodeAnalysis.C16x;
using EldaRix.Expressions;
using Xunit;

namespace EldaRix.Tests.Core
{
    public class ExpressionTests
    {
        [Fact]
        public void InfixExpressionWithVariablesEvaluates()
        {
            Expression e = Expression.TryParseInfix("(rpm * 2 + offset) / 4");
            Assert.NotNull(e);
            // The postfix order shows precedence: rpm 2 * is reduced before offset is added, and
            // the sum before / 4.
            Assert.Equal("rpm 2 * offset + 4 /", e.ToPostFixString());
            Assert.True(e.SetVariableValue<double>("rpm", 10.0));
            Assert.True(e.SetVariableValue<double>("offset", 3.0));
            // With rpm 10 and offset 3, the result is (10 * 2 + 3) / 4 = 23 / 4 = 5.75. Both
            // SetVariableValue calls return true because both names occur in the text.
            Assert.Equal(5.75, e.Evaluate<double>());

            // Equal precedence binds left to right.
            Assert.Equal(3.0, Convert.ToDouble(Expression.TryParseInfix("8 - 3 - 2").Evaluate()));
        }

        /// <summary>
        /// A minus after a closing bracket subtracts, an "@" reference finds its variable, and a
        /// real literal reads the same under a culture with a decimal comma.
        /// </summary>
        [Fact]
        public void BracketMinusPrefixedVariableAndRealLiteralEvaluate()
        {
            // Reading -1 as a negative literal would leave two operands with no operator between
            // them. Subtraction gives 5 - 1 = 4.
            Assert.Equal(4.0, Convert.ToDouble(Expression.TryParseInfix("(8 - 3) -1").Evaluate()));

            // The variable is set by the bare name gain, without the @ and the brackets, and then
            // 3 * 2 = 6.
            Expression e = Expression.TryParseInfix("@gain[] * 2");
            Assert.True(e.SetVariableValue<double>("gain", 3.0));
            Assert.Equal(6.0, Convert.ToDouble(e.Evaluate()));

            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // The finally block restores the culture, so later tests run under the original
                // one.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                Assert.Equal(5.0, Convert.ToDouble(Expression.TryParseInfix("2.5 * 2").Evaluate()));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SyntaxErrorIsReportedWithItsPosition()
        {
            Expression e = new Expression();
            ExpressionSyntaxException x = Assert.Throws<ExpressionSyntaxException>(() => e.FromInfixString("rpm * 2 #"));
            // FromInfixString throws with Position 7 for text ending in "#". TryParseInfix returns
            // null for the same text instead of throwing.
            Assert.Equal(7, x.Position);
            Assert.Null(Expression.TryParseInfix("rpm * 2 #"));
        }

        [Fact]
        public void C16xOperandExpressionBecomesPostfix()
        {
            C16xExpression e = C16xExpression.TryParseInfix("DPP2:[R0+table*2]");
            Assert.NotNull(e);
            // The indirect brackets become the postfix operator "[]", applied after the address
            // sum. The DPP2 prefix is applied last as "DPP2:".
            Assert.Equal(new[] { "R0", "table", "2", "*", "+", "[]", "DPP2:" }, e.PostFixTokens.Select(t => t.Text).ToArray());
            Assert.Equal(
                new[] { C16xExpressionTokenType.CPURegisters, C16xExpressionTokenType.Symbol, C16xExpressionTokenType.Decimal,
                        C16xExpressionTokenType.Multiply, C16xExpressionTokenType.Add, C16xExpressionTokenType.OpenIndirect,
                        C16xExpressionTokenType.DPPMask },
                e.PostFixTokens.Select(t => t.TokenType).ToArray());

            // Hex with an H suffix keeps only its digits; a bit index binds tighter than add.
            e = C16xExpression.TryParseInfix("flags.3 + 1FH");
            Assert.Equal(new[] { "flags", "3", ".", "1F", "+" }, e.PostFixTokens.Select(t => t.Text).ToArray());

            // "$" is rejected as an operand, so FromInfixString throws
            // C16xExpressionSyntaxException.
            Assert.Throws<C16xExpressionSyntaxException>(() => new C16xExpression().FromInfixString("R0 + $"));
        }

        [Fact]
        public void C16xExpressionEndingInWhitespaceParses()
        {
            // A trailing space or tab is ignored and is not read as a missing operand.
            Assert.Equal(new[] { "R0", "2", "+" }, C16xExpression.TryParseInfix("R0 + 2 ").PostFixTokens.Select(t => t.Text).ToArray());
            Assert.NotNull(C16xExpression.TryParseInfix("R0 + 2\t"));
        }

        [Fact]
        public void ExpressionEndingInWhitespaceEvaluates()
        {
            Assert.Equal(6.0, Convert.ToDouble(Expression.TryParseInfix("3 * 2 ").Evaluate()));
            Assert.Equal(6.0, Convert.ToDouble(Expression.TryParseInfix("3 * 2\t").Evaluate()));
        }
    }
}
