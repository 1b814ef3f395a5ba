using EldaRix.DynamicProperties;

namespace EldaRix.Expressions
{
    /// <summary>
    /// The type of a character in an expression
    /// </summary>
    public enum ExpressionTokenType
    {
        /// <summary>
        /// An add operator
        /// </summary>
        Add,
        /// <summary>
        /// A subtract operator
        /// </summary>
        Subtract,
        /// <summary>
        /// A divide operator
        /// </summary>
        Divide,
        /// <summary>
        /// A multiply operator
        /// </summary>
        Multiply,
        /// <summary>
        /// A power operator
        /// </summary>
        Power,
        /// <summary>
        /// A modulus operator
        /// </summary>
        Modulus,
        /// <summary>
        /// A bitand operator
        /// </summary>
        BitAnd,
        /// <summary>
        /// A bitor operator
        /// </summary>
        BitOr,
        /// <summary>
        /// A bitxor operator
        /// </summary>
        BitXor,
        /// <summary>
        /// A bitnot operator
        /// </summary>
        BitNot,
        /// <summary>
        /// A logicaland operator
        /// </summary>
        LogicalAnd,
        /// <summary>
        /// A logicalor operator
        /// </summary>
        LogicalOr,
        /// <summary>
        /// A logicalequal operator
        /// </summary>
        LogicalEqual,
        /// <summary>
        /// A logicalnotequal operator
        /// </summary>
        LogicalNotEqual,
        /// <summary>
        /// A logicalless operator
        /// </summary>
        LogicalLess,
        /// <summary>
        /// A logicallessequal operator
        /// </summary>
        LogicalLessEqual,
        /// <summary>
        /// A logicalmore operator
        /// </summary>
        LogicalMore,
        /// <summary>
        /// A logicalmoreequal operator
        /// </summary>
        LogicalMoreEqual,
        /// <summary>
        /// A function (non operator)
        /// </summary>
        Function,
        /// <summary>
        /// A comma seperator
        /// </summary>
        Seperator,
        /// <summary>
        /// An open bracket
        /// </summary>
        OpenBracket,
        /// <summary>
        /// A close bracket
        /// </summary>
        CloseBracket,
        /// <summary>
        /// A text string structure
        /// </summary>
        String,
        /// <summary>
        /// A boolean data value
        /// </summary>
        Boolean,
        /// <summary>
        /// A general numeric data value
        /// </summary>
        Numeric,
        /// <summary>
        /// A variable name
        /// </summary>
        Variable,
        /// <summary>
        /// A decimal (base-10) number structure
        /// </summary>
        Decimal,
        /// <summary>
        /// A hexadecimal (base-16) number structure
        /// </summary>
        Hexadecimal,
        /// <summary>
        /// A binary (base-2) number structure
        /// </summary>
        Binary,
        /// <summary>
        /// A variable name with an array suffix
        /// </summary>
        Array,
        /// <summary>
        /// A variable name with an array index
        /// </summary>
        Array_X,
        /// <summary>
        /// A variable name with an array index range
        /// </summary>
        Array_X1toX2,
        /// <summary>
        /// A variable name with an index on both axes
        /// </summary>
        Array_X_Y,
        /// <summary>
        /// A variable name with an index range on the first axis and an index on the second axis
        /// </summary>
        Array_X1toX2_Y,
        /// <summary>
        /// A variable name with an index on the first axis and an index range on the second axis
        /// </summary>
        Array_X_Y1toY2,
        /// <summary>
        /// A variable name with an array range on both axes
        /// </summary>
        Array_X1toX2_Y1toY2,
        /// <summary>
        /// The number of token types
        /// </summary>
        NumberOf
    };

    /// <summary>
    /// The type of variable reference expected in an expression
    /// </summary>
    public enum ExpressionVariableReferenceType
    {
        /// <summary>
        /// The value is a unitized or integer number
        /// </summary>
        Scaled,
        /// <summary>
        /// The value is a binary number
        /// </summary>
        Unscaled,
        /// <summary>
        /// The value is a text string
        /// </summary>
        Text
    }


    // This enumeration identifies the type of value found in an expression string (prior to evaluation)
    public enum ValidationValueType
    {
        /// <summary>
        /// StringLiteral is fixed at zero so that NumberOf equals the count of classified types and
        /// can size lookup arrays indexed by this enumeration.
        /// </summary>
        StringLiteral = 0,              // The value is a "quoted" string
        /// <summary>
        /// An integer is kept apart from Real so that an unscaled value is never read as a scaled
        /// real.
        /// </summary>
        Integer,                        // The value is an unscaled integer, not a string, char or real value
        /// <summary>
        /// Only digits, a decimal point and a minus sign fall in this group; an exponent form is
        /// not listed here.
        /// </summary>
        Real,                           // The value is a real number string composed of 0-9 including . and -
        /// <summary>
        /// A C style hexadecimal value carries a 0x prefix or a known type, while the assembler
        /// style below uses a suffix, so the two forms are classified separately.
        /// </summary>
        CStyleHexadecimal,              // The value is a C style hexadecimal value (including a known type or 0x)
        /// <summary>
        /// Because 0x also appears in this list, one value can match both hexadecimal groups, and
        /// the order of tests then decides the result.
        /// </summary>
        AssemberStyleHexadecimal,       // The value is an Assembler hexadecimal value (including a suffix of h, $ or 0x)
        /// <summary>
        /// Unclassified works as a wildcard: when either operand of a binary operation has this
        /// type, any type is accepted for the other operand.
        /// </summary>
        Unclassified,                   // The value does not fit into any of the groups (where one term of a binary operation is unclassified, then any type is allowed)
        /// <summary>
        /// NumberOf is one past the last real type. It is a count and is never assigned as a value.
        /// </summary>
        NumberOf                        // An out of range limit for the expression type count
    }


    // This enumeration identifies the result of an evaluation attempt
    public enum ExpressionEvaluationResult
    {
        /// <summary>
        /// Only Success means the result holds a value. Callers must check for it before they use
        /// the evaluated result.
        /// </summary>
        Success,                        // Evaluation was a success
        /// <summary>
        /// An empty expression is reported apart from a lookup failure, so an input with no value
        /// can be told from an unresolved name.
        /// </summary>
        EmptyExpression,                // The expression yielded no value
        /// <summary>
        /// Function names are looked up in the same store as variables, so one code covers both
        /// kinds of missing name.
        /// </summary>
        VariableValueNotFound           // A variable or function was not found in the CustomPropertyStore
    }
}
