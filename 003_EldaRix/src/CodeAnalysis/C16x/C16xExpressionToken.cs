using System;

namespace EldaRix.CodeAnalysis.C16x
{
    /// <summary>
    /// One token of a C16x operand expression: its type and the text it was read from (for
    /// patterns with a capture group, just the captured part).
    /// </summary>
    public class C16xExpressionToken
    {
        public readonly C16xExpressionTokenType TokenType;
        public readonly string Text;

        public C16xExpressionToken(C16xExpressionTokenType type, string text)
        {
            TokenType = type;
            Text = text;
        }

        /// <summary>
        /// Is this token an operator? The operators are the members Add to ByteOffsetOf.
        /// </summary>
        public bool IsOperator
        {
            get
            {
                if (TokenType >= C16xExpressionTokenType.Add && TokenType <= C16xExpressionTokenType.ByteOffsetOf)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Order of precedence of operations; higher binds tighter. The address prefixes (DPPn:,
        /// BYTE PTR and so on) bind loosest, so they apply to the whole operand that follows.
        /// </summary>
        public int Precedence
        {
            get
            {
                switch (TokenType)
                {
                    case C16xExpressionTokenType.BitIndex:
                        return 10;
                    case C16xExpressionTokenType.LogicalNot:
                    case C16xExpressionTokenType.OnesCompliment:
                    case C16xExpressionTokenType.High8Bits:
                    case C16xExpressionTokenType.Hex16ToBytes:
                    case C16xExpressionTokenType.ValueMask:
                    case C16xExpressionTokenType.Short:
                    case C16xExpressionTokenType.SegmentNumberOf:
                    case C16xExpressionTokenType.PageNumberOf:
                    case C16xExpressionTokenType.SegmentOffsetOf:
                    case C16xExpressionTokenType.WordOffsetOf:
                    case C16xExpressionTokenType.ByteOffsetOf:
                        return 9;
                    case C16xExpressionTokenType.Multiply:
                    case C16xExpressionTokenType.Divide:
                    case C16xExpressionTokenType.Modulus:
                        return 8;
                    case C16xExpressionTokenType.Add:
                    case C16xExpressionTokenType.Subtract:
                        return 7;
                    case C16xExpressionTokenType.ShiftLeft:
                    case C16xExpressionTokenType.ShiftRight:
                        return 6;
                    case C16xExpressionTokenType.LogicalEquals:
                    case C16xExpressionTokenType.LogicalNotEquals:
                    case C16xExpressionTokenType.LessThan:
                    case C16xExpressionTokenType.LessThanOrEquals:
                    case C16xExpressionTokenType.GreaterThan:
                    case C16xExpressionTokenType.GreaterThanOrEquals:
                    case C16xExpressionTokenType.UnsignedLessThan:
                    case C16xExpressionTokenType.UnsignedLessThanOrEquals:
                    case C16xExpressionTokenType.UnsignedGreaterThan:
                    case C16xExpressionTokenType.UnsignedGreaterThanOrEquals:
                        return 5;
                    case C16xExpressionTokenType.LogicalAnd:
                        return 4;
                    case C16xExpressionTokenType.LogicalXor:
                        return 3;
                    case C16xExpressionTokenType.LogicalOr:
                        return 2;
                    case C16xExpressionTokenType.DPPMask:
                    case C16xExpressionTokenType.LiteralOperator:
                        return 1;
                    default:
                        return 0;
                }
            }
        }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// Exception thrown when no token pattern matches an expression from a position on.
    /// </summary>
    public class C16xExpressionSyntaxException : Exception
    {
        public readonly string Expression;
        public readonly int Position;

        public C16xExpressionSyntaxException(string expression, int position)
        {
            Expression = expression;
            Position = position;
        }

        public override string Message
        {
            get
            {
                return string.Format("Syntax error in expression '{0}' at character {1}", Expression, Position);
            }
        }
    }
}
