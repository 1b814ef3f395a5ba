/*
 * Defines the token value used by the expression code, plus two exception types and a named
 * variable holder. An ExpressionToken's fixed Type decides which of its value fields mean
 * anything. FromMatch fills those fields from a regex Match by reading capture groups in a layout
 * that depends on Type, and ToString renders the token back as expression text. Precedence,
 * OperatorArguments and the Is* properties classify a token from its Type alone.
 * ExpressionVariable carries a name, a reference type, a rectangular element window and an untyped
 * Value, and uses the name as its key.
 */
using System;
using System.Xml;
using System.Linq;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using EldaRix.IO;
using EldaRix.Collections;

namespace EldaRix.Expressions
{
    /// <summary>
    /// Token type class that acts like a union of data types
    /// </summary>
    public class ExpressionToken
    {
        /// <summary>
        /// Set only by the constructors and never changed afterwards. It selects the branch in
        /// every switch below, so one instance cannot be reused for a different kind of token.
        /// </summary>
        public readonly ExpressionTokenType Type;

        // ------------------------------------------------
        // Variables used depending on context
        // ------------------------------------------------
        protected string m_text;
        /// <summary>
        /// Numeric, Decimal, Hexadecimal and Binary tokens all fill both m_real and m_integer, so
        /// either accessor gives a usable value for any numeric kind.
        /// </summary>
        protected double m_real;
        protected Int64 m_integer;
        /// <summary>
        /// Only Boolean tokens assign this field, and Clear does not reset it.
        /// </summary>
        protected bool m_boolean;
        /// <summary>
        /// Inclusive array bounds. Single-index forms store the same value in both ends of a pair,
        /// and Clear zeroes all four, so an unindexed Array token reports Width and Height of 1.
        /// </summary>
        protected int m_x1, m_x2, m_y1, m_y2;

        /// <summary>
        /// Order of precedence of operations
        /// </summary>
        public int Precedence
        {
            get
            {
                // A higher number ranks higher. For example, Multiply at 9 outranks Add at 8, and
                // LogicalAnd at 2 outranks LogicalOr at 1. Operands, brackets, the separator and
                // any unlisted type fall to 0.
                switch (Type)
                {
                    case (ExpressionTokenType.Function):
                        return 11;
                    case (ExpressionTokenType.Power):
                    case (ExpressionTokenType.BitNot):
                        return 10;
                    case (ExpressionTokenType.Multiply):
                    case (ExpressionTokenType.Divide):
                    case (ExpressionTokenType.Modulus):
                        return 9;
                    case (ExpressionTokenType.Add):
                    case (ExpressionTokenType.Subtract):
                        return 8;
                        
                    case (ExpressionTokenType.LogicalLess):
                    case (ExpressionTokenType.LogicalLessEqual):
                    case (ExpressionTokenType.LogicalMore):
                    case (ExpressionTokenType.LogicalMoreEqual):
                        return 7;
                    
                    case (ExpressionTokenType.LogicalEqual):
                    case (ExpressionTokenType.LogicalNotEqual):
                        return 6;
                    
                    case (ExpressionTokenType.BitAnd):
                        return 5;
                    
                    case (ExpressionTokenType.BitXor):
                        return 4;
                    
                    case (ExpressionTokenType.BitOr):
                        return 3;
                        
                    case (ExpressionTokenType.LogicalAnd):
                        return 2;

                    case (ExpressionTokenType.LogicalOr):
                        return 1;

                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Is this token an operator?
        /// </summary>
        public bool IsOperator
        {
            get
            {
                // This relies on the declared order of ExpressionTokenType: every member declared
                // up to and including BitNot counts as an operator.
                if (Type <= ExpressionTokenType.BitNot)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Is this token a grammar?
        /// </summary>
        public bool IsGrammar
        {
            get
            {
                // This also relies on enum order: only members declared from Numeric through
                // Variable count as non-grammar. Every other member, including any declared after
                // Variable, counts as grammar.
                if (Type >= ExpressionTokenType.Numeric && Type <= ExpressionTokenType.Variable)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Is this token an operand?
        /// </summary>
        public bool IsOperand
        {
            get
            {
                // Every member declared from Numeric onward is an operand, including the array and
                // function-name kinds if they follow Numeric in the enum.
                if (Type >= ExpressionTokenType.Numeric)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Is this a bracket?
        /// </summary>
        public bool IsBracket
        {
            get
            {
                return ((Type == ExpressionTokenType.OpenBracket) || (Type == ExpressionTokenType.CloseBracket));
            }
        }

        /// <summary>
        /// Number of operands the operator requires
        /// </summary>
        public int OperatorArguments
        {
            get
            {
                // Function and the unary BitNot take one operand, each binary arithmetic, bitwise
                // and comparison operator takes two, and every other type reports 0.
                switch (Type)
                {
                    case (ExpressionTokenType.Function):
                    case (ExpressionTokenType.BitNot):
                        return 1;

                    case (ExpressionTokenType.Add):
                    case (ExpressionTokenType.Subtract):
                    case (ExpressionTokenType.Divide):
                    case (ExpressionTokenType.Multiply):
                    case (ExpressionTokenType.Power):
                    case (ExpressionTokenType.Modulus):
                    case (ExpressionTokenType.BitAnd):
                    case (ExpressionTokenType.BitOr):
                    case (ExpressionTokenType.BitXor):
                    case (ExpressionTokenType.LogicalAnd):
                    case (ExpressionTokenType.LogicalOr):
                    case (ExpressionTokenType.LogicalEqual):
                    case (ExpressionTokenType.LogicalNotEqual):
                    case (ExpressionTokenType.LogicalLess):
                    case (ExpressionTokenType.LogicalLessEqual):
                    case (ExpressionTokenType.LogicalMore):
                    case (ExpressionTokenType.LogicalMoreEqual):
                        return 2;

                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Get token text value
        /// </summary>
        public string Text
        {
            get
            {
                return m_text;
            }
        }

        /// <summary>
        /// Get array width
        /// </summary>
        public int Width
        {
            get
            {
                // The bounds are inclusive, so a token read from "a[2..5]" has x1 = 2 and x2 = 5,
                // and Width gives 5 - 2 + 1 = 4.
                return (m_x2 - m_x1 + 1);
            }
        }

        /// <summary>
        /// Get array height
        /// </summary>
        public int Height
        {
            get
            {
                // This uses the same inclusive rule as Width. One-dimensional forms leave both y
                // bounds at 0, which gives a Height of 1.
                return (m_y2 - m_y1 + 1);
            }
        }

        /// <summary>
        /// Get array X offset
        /// </summary>
        public int OffsetX
        {
            get
            {
                return m_x1;
            }
        }

        /// <summary>
        /// Get array Y offset
        /// </summary>
        public int OffsetY
        {
            get
            {
                return m_y1;
            }
        }

        /// <summary>
        /// Return real value
        /// </summary>
        public double RealValue
        {
            get
            {
                return m_real;
            }
        }

        /// <summary>
        /// Return integer value
        /// </summary>
        public Int64 IntegerValue
        {
            get
            {
                return m_integer;
            }
        }

        /// <summary>
        /// Return boolean value
        /// </summary>
        public bool BooleanValue
        {
            get
            {
                return m_boolean;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ExpressionToken(ExpressionTokenType type)
        {
            // Creates a token with no value fields set. This suits operators, brackets and
            // separators, which carry only their Type.
            Type = type;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ExpressionToken(ExpressionTokenType type, Match match)
        {
            Type = type;
            // FromMatch reads this.Type, so Type must be assigned before this call.
            FromMatch(match);
        }

        /// <summary>
        /// Clear operand variables
        /// </summary>
        public virtual void Clear()
        {
            // Resets the text, numeric and array fields so that a repeated FromMatch leaves no
            // values from an earlier match.
            m_text = null;
            m_real = 0.0;
            m_integer = 0;
            m_x1 = m_x2 = m_y1 = m_y2 = 0;
        }

        /// <summary>
        /// Set type from match object
        /// </summary>
        public virtual void FromMatch(Match input)
        {
            // Clear old values
            Clear();

            // Set value
            m_text = input.Value;

            // Specify which part of the expression contains the value
            switch (Type)
            {
                // Numeric value
                case (ExpressionTokenType.Numeric):
                    // Parses the whole match with the invariant culture, so "1.5" reads as one and
                    // a half in any locale. Text that does not parse throws FormatException.
                    m_real = Convert.ToDouble(input.Value, System.Globalization.CultureInfo.InvariantCulture);
                    // The cast truncates toward zero, so "2.7" gives 2 and "-2.7" gives -2.
                    m_integer = (Int64)m_real;
                    break;

                // Integer
                case (ExpressionTokenType.Decimal):
                    // Reads capture group 1 rather than the whole match, so the token pattern must
                    // capture only the digits in that group.
                    m_integer = System.Convert.ToInt64(input.Groups[1].Value);
                    m_real = (double)m_integer;
                    break;

                // Hexadecimal integer
                case (ExpressionTokenType.Hexadecimal):
                    // Base-16 conversion of group 1. For example, "ff" gives 255, and m_real then
                    // becomes 255.0.
                    m_integer = System.Convert.ToInt64(input.Groups[1].Value, 16);
                    m_real = (double)m_integer;
                    break;

                // Binary integer
                case (ExpressionTokenType.Binary):
                    // Base-2 conversion of group 1. For example, "101" gives 5.
                    m_integer = System.Convert.ToInt64(input.Groups[1].Value, 2);
                    m_real = (double)m_integer;
                    break;

                // String value
                case (ExpressionTokenType.String):
                    // Replaces the whole-match text set above with group 1, so Text holds the
                    // string contents and ToString adds the double quotes back.
                    m_text = input.Groups[1].Value;
                    break;

                case (ExpressionTokenType.Boolean):
                    // The comparison ignores case, so "TRUE" and "True" give true. Any other
                    // captured text gives false.
                    m_boolean = ((input.Groups[1].Value.ToLower() == "true") ? true : false);
                    break;

                // Function name
                case (ExpressionTokenType.Function):
                    // Group 1 holds the function name. ToString then renders it with only an
                    // opening bracket after it.
                    m_text = input.Groups[1].Value;
                    break;

                case (ExpressionTokenType.Array):
                    // This is the bare array name with no indices. Its bounds stay at the zeros
                    // set by Clear.
                    m_text = input.Groups[1].Value;
                    break;

                case (ExpressionTokenType.Array_X):
                    m_text = input.Groups[1].Value;
                    // A single index sets both x ends, so "a[3]" gives OffsetX 3 and Width 1.
                    m_x1 = m_x2 = System.Convert.ToInt32(input.Groups[2].Value);
                    break;

                case (ExpressionTokenType.Array_X1toX2):
                    m_text = input.Groups[1].Value;
                    // Groups 2 and 3 are the first and last x index, in that order.
                    m_x1 = System.Convert.ToInt32(input.Groups[2].Value);
                    m_x2 = System.Convert.ToInt32(input.Groups[3].Value);
                    break;

                case (ExpressionTokenType.Array_X_Y):
                    m_text = input.Groups[1].Value;
                    // Group 2 is x and group 3 is y, and each pair collapses to one index, so
                    // Width and Height are both 1.
                    m_x1 = m_x2 = System.Convert.ToInt32(input.Groups[2].Value);
                    m_y1 = m_y2 = System.Convert.ToInt32(input.Groups[3].Value);
                    break;

                case (ExpressionTokenType.Array_X1toX2_Y):
                    m_text = input.Groups[1].Value;
                    // The x range comes from groups 2 and 3, and the single y index comes from
                    // group 4.
                    m_x1 = System.Convert.ToInt32(input.Groups[2].Value);
                    m_x2 = System.Convert.ToInt32(input.Groups[3].Value);
                    m_y1 = m_y2 = System.Convert.ToInt32(input.Groups[4].Value);
                    break;

                case (ExpressionTokenType.Array_X_Y1toY2):
                    m_text = input.Groups[1].Value;
                    // Here x is the single index in group 2, and the y range comes from groups 3
                    // and 4.
                    m_x1 = m_x2 = System.Convert.ToInt32(input.Groups[2].Value);
                    m_y1 = System.Convert.ToInt32(input.Groups[3].Value);
                    m_y2 = System.Convert.ToInt32(input.Groups[4].Value);
                    break;

                case (ExpressionTokenType.Array_X1toX2_Y1toY2):
                    m_text = input.Groups[1].Value;
                    // This is the full two-dimensional range: groups 2 and 3 give x from first to
                    // last, and groups 4 and 5 give y. For example, "a[0..1,2..4]" yields Width 2
                    // and Height 3.
                    m_x1 = System.Convert.ToInt32(input.Groups[2].Value);
                    m_x2 = System.Convert.ToInt32(input.Groups[3].Value);
                    m_y1 = System.Convert.ToInt32(input.Groups[4].Value);
                    m_y2 = System.Convert.ToInt32(input.Groups[5].Value);
                    break;

            }
        }

        /// <summary>
        /// Convert to string
        /// </summary>
        public override string ToString()
        {
            // Maps each type back to expression text. Note the symbols chosen: BitXor renders as
            // "~" and BitNot as "!".
            switch (Type)
            {
                case (ExpressionTokenType.Seperator): return ",";
                case (ExpressionTokenType.Add): return "+";
                case (ExpressionTokenType.Subtract): return "-";
                case (ExpressionTokenType.Divide): return "/";
                case (ExpressionTokenType.Multiply): return "*";
                case (ExpressionTokenType.OpenBracket): return "(";
                case (ExpressionTokenType.CloseBracket): return ")";
                case (ExpressionTokenType.Power): return "^";
                case (ExpressionTokenType.Modulus): return "%";
                case (ExpressionTokenType.BitAnd): return "&";
                case (ExpressionTokenType.BitOr): return "|";
                case (ExpressionTokenType.BitXor): return "~";
                case (ExpressionTokenType.BitNot): return "!";
                case (ExpressionTokenType.LogicalAnd): return "&&";
                case (ExpressionTokenType.LogicalOr): return "||";
                case (ExpressionTokenType.LogicalEqual): return "==";
                case (ExpressionTokenType.LogicalNotEqual): return "!=";
                case (ExpressionTokenType.LogicalLess): return "<";
                case (ExpressionTokenType.LogicalLessEqual): return "<=";
                case (ExpressionTokenType.LogicalMore): return ">";
                case (ExpressionTokenType.LogicalMoreEqual): return ">=";
                // These format with the current culture while FromMatch parses with the invariant
                // culture, so this output reparses only where the current culture uses '.'.
                case (ExpressionTokenType.Numeric): return Convert.ToString(m_real);
                case (ExpressionTokenType.Variable): return m_text;
                // Decimal, Hexadecimal and Binary print m_integer, not the original text, so
                // "0x00FF" renders back as "0xff".
                case (ExpressionTokenType.Decimal): return System.Convert.ToString(m_integer);
                // Convert.ToString with base 16 produces lowercase digits without a prefix, so the
                // "0x" is added here. For example, 255 becomes "0xff".
                case (ExpressionTokenType.Hexadecimal): return "0x" + System.Convert.ToString(m_integer, 16);
                case (ExpressionTokenType.Binary): return "0b" + System.Convert.ToString(m_integer, 2);
                // The quotes are added around m_text as it stands, and any quote characters inside
                // it are not escaped.
                case (ExpressionTokenType.String): return "\"" + m_text + "\"";
                // bool.ToString gives "True" or "False", so it is lowered to "true" or "false" to
                // match the case-insensitive parse in FromMatch.
                case (ExpressionTokenType.Boolean): return m_boolean.ToString().ToLower();
                case (ExpressionTokenType.Function): return m_text + "(";
                case (ExpressionTokenType.Array): return m_text + "[]";
                // Array forms print only the bounds each shape uses. For example, Array_X_Y with x
                // = 1 and y = 2 prints "name[1,2]".
                case (ExpressionTokenType.Array_X): return m_text + "[" + System.Convert.ToString(m_x1) + "]";
                case (ExpressionTokenType.Array_X1toX2): return m_text + "[" + System.Convert.ToString(m_x1) + ".." + System.Convert.ToString(m_x2) + "]";
                case (ExpressionTokenType.Array_X_Y): return m_text + "[" + System.Convert.ToString(m_x1) + "," + System.Convert.ToString(m_y1) + "]";
                case (ExpressionTokenType.Array_X1toX2_Y): return m_text + "[" + System.Convert.ToString(m_x1) + ".." + System.Convert.ToString(m_x2) + "," + System.Convert.ToString(m_y1) + "]";
                case (ExpressionTokenType.Array_X_Y1toY2): return m_text + "[" + System.Convert.ToString(m_x1) + "," + System.Convert.ToString(m_y1) + ".." + System.Convert.ToString(m_y2) + "]";
                case (ExpressionTokenType.Array_X1toX2_Y1toY2): return m_text + "[" + System.Convert.ToString(m_x1) + ".." + System.Convert.ToString(m_x2) + "," + System.Convert.ToString(m_y1) + ".." + System.Convert.ToString(m_y2) + "]";

                default:
                    // Any type that has no case above throws, so a new token type needs a case
                    // here before its tokens can be printed.
                    throw (new Exception("Unhandled code in ExpressionToken.ToString()"));
            }
        }
    }


    /// <summary>
    /// Exception thrown when there is a syntax error in the expression
    /// </summary>
    public class ExpressionSyntaxException : Exception
    {
        /// <summary>
        /// Both fields are set only by the constructor and then feed the formatted message.
        /// </summary>
        public readonly string Expression;
        public readonly int Position;

        /// <summary>
        /// The base Exception is given no message here; the Message override below builds it
        /// instead.
        /// </summary>
        public ExpressionSyntaxException(string expression, int position)
        {
            Expression = expression;
            Position = position;
        }

        public override string ToString()
        {
            // For example, expression "1+*2" with position 2 gives "Syntax error in expression
            // '1+*2' at character 2".
            return string.Format("Syntax error in expression '{0}' at character {1}", Expression, Position);
        }

        public override string Message
        {
            get
            {
                // Message is routed through ToString, so callers reading Message get the formatted
                // text above. ToString omits the exception type and stack trace that
                // Exception.ToString would normally include.
                return ToString();
            }
        }
    }


    /// <summary>
    /// Exception thrown when there is a reference error in the expression
    /// </summary>
    public class ExpressionEvaluationException : Exception
    {
        /// <summary>
        /// Holds the evaluation result code that goes with the failure. Text holds the
        /// caller-supplied description.
        /// </summary>
        public readonly ExpressionEvaluationResult Type;
        public readonly string Text;

        public ExpressionEvaluationException(ExpressionEvaluationResult result, string message)
        {
            Type = result;
            Text = message;
        }

        public override string ToString()
        {
            // Returns only the supplied text, so logging this exception shows no exception type or
            // stack trace.
            return Text;
        }

        public override string Message
        {
            get
            {
                return ToString();
            }
        }
    }


    /// <summary>
    /// Expression based variable
    /// </summary>
    public class ExpressionVariable : IStringKeyedObject
    {
        /// <summary>
        /// How to handle the reference
        /// </summary>
        public readonly ExpressionVariableReferenceType ReferenceType;

        /// <summary>
        /// Variable name
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Element offset in x and y (usually 0)
        /// </summary>
        public readonly int OffsetX, OffsetY;

        /// <summary>
        /// Width and height of referenced element (usually 1)
        /// </summary>
        public readonly int Width, Height;

        /// <summary>
        /// Variable value
        /// </summary>
        public object Value;

        /// <summary>
        /// Get key
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public string Key
        {
            // The name doubles as the key for IStringKeyedObject, and the XmlIgnore attribute
            // keeps this property out of XML serialization.
            get { return Name; }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ExpressionVariable()
        {
            // These are the defaults: a Scaled reference to a single element at offset 0,0 with no
            // name.
            Name = null;
            ReferenceType = ExpressionVariableReferenceType.Scaled;
            OffsetX = OffsetY = 0;
            Width = Height = 1;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ExpressionVariable(string name, ExpressionVariableReferenceType type)
        {
            // A named single-element reference with offset 0,0 and size 1 by 1.
            Name = name;
            ReferenceType = type;
            OffsetX = OffsetY = 0;
            Width = Height = 1;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ExpressionVariable(string name, ExpressionVariableReferenceType type, int x, int y, int width, int height)
        {
            // Stores the window as given, with no checks on offsets or sizes. Callers must pass a
            // positive width and height.
            Name = name;
            ReferenceType = type;
            OffsetX = x;
            OffsetY = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Callback for when the key changes
        /// </summary>
        public event IStringKeyedObjectKeyChangeHandler KeyChanged;

        /// <summary>
        /// To string - display name and value
        /// </summary>
        public override string ToString()
        {
            // A single element prints as "name (ValueType, ReferenceType) = value". For example,
            // Name "a" with an int Value of 5 and Scaled gives "a (System.Int32, Scaled) = 5".
            string val = Name;
            if ((Width == 1) && (Height == 1))
            {
                if (Value != null)
                    val = val + string.Format(" ({0}, {1}) = ", Value.GetType().ToString(), ReferenceType.ToString());
                else
                    val = val + string.Format(" ({0}) = ", ReferenceType.ToString());
            }
            else
            {
                // A larger window adds the size. For example, with width 2, height 3 and no Value,
                // this gives "a ([2x3], Scaled) = ".
                if (Value != null)
                    val = val + string.Format(" ({0}[{1}x{2}], {3}) = ", Value.GetType().ToString(), Width.ToString(), Height.ToString(), ReferenceType.ToString());
                else
                    val = val + string.Format(" ([{0}x{1}], {2}) = ", Width.ToString(), Height.ToString(), ReferenceType.ToString());
            }

            // A null Value is printed as "(no value)" rather than left empty, so an unset variable
            // is distinct from one whose value prints as an empty string.
            if (Value == null)
                val = val + "(no value)";
            else
                val = val + Value.ToString();

            return val;
        }
    }
}
