using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace EldaRix.CodeAnalysis.C16x
{
    /// <summary>
    /// Holds one expression as a postfix token list, built from an infix string by a shunting-yard
    /// pass over the tokens from tokenise.
    /// </summary>
    public class C16xExpression
    {
        protected bool m_validated;
        public LinkedList<C16xExpressionToken> PostFixTokens { get; protected set; }
        // Store the regular expressions in an ordered array 
        // such that each has an integer index (i.e. remove strings used as indices)
        // They must remain in step with C16xExpressionTokenType!
        protected static Regex[] m_regex = new Regex[(int)C16xExpressionTokenType.MemoryAddress + 1];
        /// <summary>
        /// Fills every slot of m_regex once, indexed by token type. A type left without a pattern
        /// would leave a null slot, and the scan in tokenise would fail on it.
        /// </summary>
        static C16xExpression()
        {
            // Immediate
            m_regex[(int)C16xExpressionTokenType.Immediate] = new Regex(@"#");
            // Operators
            m_regex[(int)C16xExpressionTokenType.Add] = new Regex(@"\+");
            m_regex[(int)C16xExpressionTokenType.Subtract] = new Regex(@"\-");
            m_regex[(int)C16xExpressionTokenType.Divide] = new Regex(@"\/");
            m_regex[(int)C16xExpressionTokenType.Multiply] = new Regex(@"\*");
            m_regex[(int)C16xExpressionTokenType.Modulus] = new Regex(@"\%|MOD");
            m_regex[(int)C16xExpressionTokenType.ShiftLeft] = new Regex(@"\<\<|SHL");
            m_regex[(int)C16xExpressionTokenType.ShiftRight] = new Regex(@"\>\>|SHR");
            m_regex[(int)C16xExpressionTokenType.LogicalEquals] = new Regex(@"\=\=|EQ");
            m_regex[(int)C16xExpressionTokenType.LogicalNotEquals] = new Regex(@"\!\=|NE");
            // Put together with the scan rule in tokenise, "<" and "<<" both match at the same
            // index, and the longer match wins, so "a<<b" becomes ShiftLeft rather than two
            // LessThan tokens.
            m_regex[(int)C16xExpressionTokenType.LessThan] = new Regex(@"\<|LT");
            m_regex[(int)C16xExpressionTokenType.LessThanOrEquals] = new Regex(@"\<\=|LE");
            m_regex[(int)C16xExpressionTokenType.GreaterThan] = new Regex(@"\>|GT");
            m_regex[(int)C16xExpressionTokenType.GreaterThanOrEquals] = new Regex(@"\>\=|GE");
            m_regex[(int)C16xExpressionTokenType.UnsignedLessThan] = new Regex(@"ULT");
            m_regex[(int)C16xExpressionTokenType.UnsignedLessThanOrEquals] = new Regex(@"ULE");
            m_regex[(int)C16xExpressionTokenType.UnsignedGreaterThan] = new Regex(@"UGT");
            m_regex[(int)C16xExpressionTokenType.UnsignedGreaterThanOrEquals] = new Regex(@"UGE");
            m_regex[(int)C16xExpressionTokenType.LogicalNot] = new Regex(@"\!");
            m_regex[(int)C16xExpressionTokenType.LogicalAnd] = new Regex(@"\&|AND");
            m_regex[(int)C16xExpressionTokenType.LogicalOr] = new Regex(@"\||OR");
            m_regex[(int)C16xExpressionTokenType.LogicalXor] = new Regex(@"\^|XOR");
            m_regex[(int)C16xExpressionTokenType.OnesCompliment] = new Regex(@"\~|NOT");
            m_regex[(int)C16xExpressionTokenType.High8Bits] = new Regex(@"HIGH");
            m_regex[(int)C16xExpressionTokenType.Hex16ToBytes] = new Regex(@"LOW");
            m_regex[(int)C16xExpressionTokenType.BitIndex] = new Regex(@"\.");
            // C160 Literal Operators: DPP Masks
            m_regex[(int)C16xExpressionTokenType.DPPMask] = new Regex(@"DPP0\s?\:|DPP1\s?\:|DPP2\s?\:|DPP3\s?\:");
            // C166 Literal Operators
            m_regex[(int)C16xExpressionTokenType.LiteralOperator] = new Regex(@"BYTE\sPTR|WORD\sPTR|BITWORD\sPTR|NEAR\sPTR|FAR\sPTR|BIT\sPTR");
            // C166 Literal Operators: Value Mask Truncation
            m_regex[(int)C16xExpressionTokenType.ValueMask] = new Regex(@"DATA3|DATA4|DATA8|DATA16");
            // C166 Literal Operators: SHORT
            m_regex[(int)C16xExpressionTokenType.Short] = new Regex(@"SHORT");
            m_regex[(int)C16xExpressionTokenType.SegmentNumberOf] = new Regex(@"SEG");
            m_regex[(int)C16xExpressionTokenType.PageNumberOf] = new Regex(@"PAG");
            m_regex[(int)C16xExpressionTokenType.SegmentOffsetOf] = new Regex(@"SOF");
            m_regex[(int)C16xExpressionTokenType.WordOffsetOf] = new Regex(@"POF");
            m_regex[(int)C16xExpressionTokenType.ByteOffsetOf] = new Regex(@"BOF");
            // ST10 Identifiers
            m_regex[(int)C16xExpressionTokenType.SystemRegister] = new Regex(@"DPP0|DPP1|DPP2|DPP3|CSP|MDH|MDL|CP|SP|STKOV|STKUN");
            // C166 Pre-Builts
            m_regex[(int)C16xExpressionTokenType.PreBuilt] = new Regex(@"MDC|PSW|ZEROS|ONES");
            // PSW Bit Fields
            m_regex[(int)C16xExpressionTokenType.PSWBit] = new Regex(@"N|C|V|Z|E|MULIP|USR0|HLDEN|IEN");
            // C166 Condition Codes
            m_regex[(int)C16xExpressionTokenType.CC_Mode] = new Regex(@"cc_UC|cc_Z|cc_NZ|cc_V|cc_NV|cc_NN|cc_C|cc_NC|cc_EQ|cc_NE|cc_ULT|cc_ULE|cc_UGE|cc_UGT|cc_SLT|cc_SLE|cc_SGE|cc_SGT|cc_NET|cc_N");
            // Grouping and Separators
            m_regex[(int)C16xExpressionTokenType.OpenBracket] = new Regex(@"\(");
            m_regex[(int)C16xExpressionTokenType.CloseBracket] = new Regex(@"\)");
            m_regex[(int)C16xExpressionTokenType.OpenIndirect] = new Regex(@"\[");
            m_regex[(int)C16xExpressionTokenType.CloseIndirect] = new Regex(@"\]");
            // Literals
            m_regex[(int)C16xExpressionTokenType.Decimal] = new Regex(@"(?<!\w)((?:(?<![\w\)\]]\s*)[+-])?[0-9]+)");
            // Only the trailing H marks this as hex. "1FH" is one Hex token with value "1F", while
            // "10" alone is Decimal.
            m_regex[(int)C16xExpressionTokenType.Hex] = new Regex(@"([0-9A-Fa-f]+)(?>[Hh])");
            m_regex[(int)C16xExpressionTokenType.Binary] = new Regex(@"(?<!\w)([01]+)(?>[Bb])");
            m_regex[(int)C16xExpressionTokenType.Octal] = new Regex(@"(?<!\w)([0-7]+)(?>[Oo])");
            m_regex[(int)C16xExpressionTokenType.String] = new Regex("\\x22(\\w+)\\x22");
            m_regex[(int)C16xExpressionTokenType.Character] = new Regex(@"\'(\w)\'");
            m_regex[(int)C16xExpressionTokenType.CPURegisters] = new Regex(@"R15|R14|R13|R12|R11|R10|R9|R8|R7|R6|R5|R4|R3|R2|R1|R0");
            m_regex[(int)C16xExpressionTokenType.CPURegistersLow] = new Regex(@"RL7|RL6|RL5|RL4|RL3|RL2|RL1|RL0");
            m_regex[(int)C16xExpressionTokenType.CPURegistersHigh] = new Regex(@"RH7|RH6|RH5|RH4|RH3|RH2|RH1|RH0");
            // Symbol
            m_regex[(int)C16xExpressionTokenType.Symbol] = new Regex(@"([A-Za-z_]+[0-9A-Za-z_]*)");
            // Memory Addresses
            m_regex[(int)C16xExpressionTokenType.MemoryAddress] = new Regex(@"@([A-Za-z_]+[0-9A-Za-z_]*)");
            return;
        }

        public C16xExpression()
        {
            PostFixTokens = new LinkedList<C16xExpressionToken>();
            m_validated = false;
            return;
        }

        /// <summary>
        /// Splits input into tokens by taking, at each position, the earliest match of any pattern,
        /// and among matches at the same start the longest one. It returns false on null or empty
        /// input, or on input that is empty after control characters are stripped. It throws
        /// C16xExpressionSyntaxException when no pattern matches from the current position.
        /// </summary>
        protected static bool tokenise(string input, bool removewhitespace, out LinkedList<C16xExpressionToken> tokens, bool isinfix)
        {
            int i;
            C16xExpressionTokenType major;
            C16xExpressionTokenType tokentype;
            Match outmatch = null;
            string delspaces = "";
            StringBuilder delspacessb;
            tokens = new LinkedList<C16xExpressionToken>(); // Qualify output parameter
            if ((input == "") || (input == null)) return false;
            // Remove the spaces from the input string
            delspacessb = new StringBuilder();
            for (i = 0; i < input.Length; i++)
            {
                // Control characters are always dropped. Spaces and tabs are kept only when
                // removewhitespace is false.
                if ((removewhitespace == true) && (input[i] <= ' ')) continue; // Remove or disallow whitespace and control chars
                else if ((removewhitespace == false) && (input[i] <= ' ') && (input[i] != ' ') && (input[i] != '\t')) continue; // Disallow whitespace and control chars
                else delspacessb.Append(input[i]);
                continue;
            }
            delspaces = delspacessb.ToString();
            // Match indexes and the position in a syntax exception refer to this stripped string,
            // not to the caller's text.
            input = delspaces; // Ensure that outmatch positions will be output on the expression string with no spaces
            if ((delspaces == "") || (delspaces == null)) return false; // Can't invalid this state until after space removal
            // Check each of the rules in order until we find a match on at least one expression
            for (i = 0; true; )
            {
                tokentype = C16xExpressionTokenType.Add; // Initialise to anything to avoid compiler warning
                Match earliestfirstmatch = null;
                // Starts at slot 0 (Immediate), so every pattern in m_regex is tried.
                for (major = C16xExpressionTokenType.Immediate; major < C16xExpressionTokenType.MemoryAddress + 1; major++) // Go through the patterns and match against the first C16x_GROUP and C16x_LITERAL in targetstring
                {
                    outmatch = m_regex[(int)major].Match(delspaces, i);
                    if (outmatch.Success == false) continue; // Finish on zero characters is allowed but we don't want that to count as a match here succeed
                    bool replace = false;
                    if (earliestfirstmatch != null) // If this is the top-most string LITERAL (i.e. earliest), flag that we want to override the currently matched most
                    {
                        // With a tie on length at the same start, the earlier token type in the
                        // enum keeps the match. For "cc_Z", CC_Mode at length 4 beats PSWBit "C"
                        // at length 1.
                        if ((outmatch.Index <= earliestfirstmatch.Index) && (outmatch.Length > earliestfirstmatch.Length)) replace = true;
                        // A match that starts earlier always wins, even when it is shorter. This
                        // keeps the tokens in left-to-right order.
                        if (outmatch.Index < earliestfirstmatch.Index) replace = true;
                    }
                    else replace = true; // Flag to load outmatch into earliestfirstmatch
                    if (replace == true) // Store index of matched pattern and result (so far the matched pattern is the top-most and longest)
                    {
                        tokentype = major;
                        earliestfirstmatch = outmatch;
                        continue;
                    }
                    continue;
                }
                // Reached when no pattern matches anywhere from i to the end. Characters that some
                // pattern skips over before its match are silently dropped, as long as another
                // match exists further on.
                if (earliestfirstmatch == null) // No patterns matched and we're not at the end of the string, kick back
                {
                    throw new C16xExpressionSyntaxException(input, i);
                }
                // Uses the last group, so patterns with a capture group store just the captured
                // text, for example "1F" from "1FH", and patterns without one store the whole
                // match.
                tokens.AddLast(new C16xExpressionToken(tokentype, earliestfirstmatch.Groups[earliestfirstmatch.Groups.Count - 1].Value));
                // Every successful match here is at least one character long, so i always moves
                // forward and the loop ends. Trailing spaces and tabs match no pattern, so the loop
                // ends before them.
                i = earliestfirstmatch.Index + earliestfirstmatch.Length;
                if (i >= delspaces.TrimEnd(' ', '\t').Length) break;
                continue;
            }
            return true;
        }

        /// <summary>
        /// Returns false only when tokenising fails. A syntax exception from tokenise is not caught
        /// here. Unmatched brackets are not reported, and a stray "(" left on the stack is emitted
        /// into the output at the end.
        /// </summary>
        public bool FromInfixString(string infixexpression)
        {
            LinkedList<C16xExpressionToken> infixtokens = new LinkedList<C16xExpressionToken>();
            LinkedListNode<C16xExpressionToken> currentinfix;
            Stack<C16xExpressionToken> operators = new Stack<C16xExpressionToken>();
            // Discards any previous result before parsing, so a failed call leaves an empty token
            // list.
            m_validated = false; // Flag to recompile this to an expression tree (once we have gotten so far as this)
            PostFixTokens = new LinkedList<C16xExpressionToken>();

            if (tokenise(infixexpression, false, out infixtokens, true) == false) return false;

            // Create a 'Reverse Polish' expression (tokens in order of priority in a linked list)
            for (currentinfix = infixtokens.First; currentinfix != null; currentinfix = currentinfix.Next)
            {
                if (currentinfix.Value.IsOperator == true) // Monadic or Dyadic operator
                {
                    while (operators.Count > 0) // Move the stack of operators already read onto the output, until we get 
                    {
                        if (operators.Peek().TokenType == C16xExpressionTokenType.OpenBracket) break; // Next operator has no precedence
                        // Pops equal or higher precedence first, which makes same-precedence
                        // operators left-associative: "a-b-c" becomes "a b - c -".
                        if (operators.Peek().Precedence < currentinfix.Value.Precedence) break; // Next operator has less precedence
                        PostFixTokens.AddLast(operators.Pop());
                        continue;
                    }
                    operators.Push(currentinfix.Value); // Push the current operator onto the stack
                    continue;
                }
                switch (currentinfix.Value.TokenType)
                {
                    case C16xExpressionTokenType.OpenBracket:
                    case C16xExpressionTokenType.OpenIndirect: // (, [ encountered => left parenthesis
                        operators.Push(currentinfix.Value); // Data packet / expression: push onto the stack
                        break;
                    case C16xExpressionTokenType.CloseBracket: // Until the '(' is reached: pops the top of the stack and adds to the output string
                        while (operators.Count > 0)
                        {
                            C16xExpressionToken stoptoken = operators.Pop();
                            if (stoptoken.TokenType == C16xExpressionTokenType.OpenBracket) break;
                            PostFixTokens.AddLast(stoptoken);
                            continue;
                        }
                        break;
                    // A closed "[...]" is replaced by one OpenIndirect token with the value "[]"
                    // after its contents, so "[R0+2]" becomes "R0 2 + []".
                    case C16xExpressionTokenType.CloseIndirect: // Until the '[' is reached: pops the top of the stack and adds to the output, then marks the indirection
                        while (operators.Count > 0)
                        {
                            C16xExpressionToken stoptoken = operators.Pop();
                            if (stoptoken.TokenType != C16xExpressionTokenType.OpenIndirect)
                            {
                                PostFixTokens.AddLast(stoptoken);
                            }
                            else
                            {
                                PostFixTokens.AddLast(new C16xExpressionToken(C16xExpressionTokenType.OpenIndirect, "[]"));
                                break;
                            }
                            continue;
                        }
                        break;
                    default:
                        PostFixTokens.AddLast(currentinfix.Value); // Data packet / expression (literal, identifier, etc.): sent straight to output
                        break;
                }
            }
            while (operators.Count > 0) // Pop any operators left on the stack onto the output stream
            {
                PostFixTokens.AddLast(operators.Pop());
                continue;
            }
            return true; // Might be invalid, but it's syntactically OK
        }

        /// <summary>
        /// Turns any failure, including a syntax exception, into a null result.
        /// </summary>
        public static C16xExpression TryParseInfix(string expression)
        {
            try
            {

                C16xExpression output = new C16xExpression();
                if (output.FromInfixString(expression) == false) return null;
                return output;
            }
            catch
            {
                return null;
            }
        }
    }
}
