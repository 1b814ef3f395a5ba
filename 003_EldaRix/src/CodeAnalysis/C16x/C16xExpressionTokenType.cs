namespace EldaRix.CodeAnalysis.C16x
{
    /// <summary>
    /// The kinds of token in a C16x assembler operand expression. C16xExpression.m_regex is
    /// indexed by this enum and scanned from Immediate to MemoryAddress, so the order of the members
    /// is the order in which patterns are tried (on a tie the earlier member wins). The
    /// operators run from Add to ByteOffsetOf.
    /// </summary>
    public enum C16xExpressionTokenType
    {
        Immediate,
        // Operators
        Add,
        Subtract,
        Divide,
        Multiply,
        Modulus,
        ShiftLeft,
        ShiftRight,
        LogicalEquals,
        LogicalNotEquals,
        LessThan,
        LessThanOrEquals,
        GreaterThan,
        GreaterThanOrEquals,
        UnsignedLessThan,
        UnsignedLessThanOrEquals,
        UnsignedGreaterThan,
        UnsignedGreaterThanOrEquals,
        LogicalNot,
        LogicalAnd,
        LogicalOr,
        LogicalXor,
        OnesCompliment,
        High8Bits,
        Hex16ToBytes,
        BitIndex,
        DPPMask,
        LiteralOperator,
        ValueMask,
        Short,
        SegmentNumberOf,
        PageNumberOf,
        SegmentOffsetOf,
        WordOffsetOf,
        ByteOffsetOf,
        // Identifiers
        SystemRegister,
        PreBuilt,
        PSWBit,
        CC_Mode,
        // Grouping
        OpenBracket,
        CloseBracket,
        OpenIndirect,
        CloseIndirect,
        // Literals
        Decimal,
        Hex,
        Binary,
        Octal,
        String,
        Character,
        CPURegisters,
        CPURegistersLow,
        CPURegistersHigh,
        Symbol,
        MemoryAddress
    }
}
