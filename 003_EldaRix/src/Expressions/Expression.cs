/*
 * Parses arithmetic, bitwise, logical and comparison expressions over numbers, strings, booleans,
 * variables and matrices, stores each one as a postfix token list, and evaluates that list. Text
 * enters through FromInfixString or FromPostfixString. In both, tokenise splits the text using the
 * shared RegularExpressions table. The infix path then reorders the tokens with an operator stack,
 * and both paths rebuild the variable table from the postfix list. Callers set variable values
 * with SetVariableValue after parsing, because each parse replaces the table, and then call
 * Evaluate. Evaluate runs a value stack and hands each operator to an op_ method, which picks the
 * result type from the runtime types of its operands.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using EldaRix.Collections;

namespace EldaRix.Expressions
{
    /// <summary>
    /// Holds one parsed expression at a time; PostFixTokens and Variables are replaced or rebuilt
    /// by every successful parse, so an instance is reused simply by parsing new text into it.
    /// </summary>
    public class Expression
    {

        #region fields

        //reg exp for token matching
        protected static Regex[] RegularExpressions = new Regex[]
        { 
            new Regex(@"\+"), //= add
            new Regex(@"\-"), //= minus
            new Regex(@"\/"), //= divide
            new Regex(@"\*"), //= multiply
            new Regex(@"\^"), //= power
            new Regex(@"\%"), //= modulus
            new Regex(@"\&"), //= AND
            new Regex(@"\|"), //= OR
            new Regex(@"\~"), //= BITWISE NOT
            new Regex(@"\!"), //= NOT
            new Regex(@"\&\&"), //= and
            new Regex(@"\|\|"), //= or
            new Regex(@"\=\="), //= equal
            new Regex(@"\!\="), //= not equal
            new Regex(@"\<"), //= less than
            new Regex(@"\<\="), //= less than  or equal
            new Regex(@"\>"), //= more than
            new Regex(@"\>\="), //= more than  or equal
            new Regex(@"([\w]+)\("), //function(
            new Regex(@","), //= seperator
            new Regex(@"\((?<!\w)"), //= open bracket
            new Regex(@"\)"), //= close bracket
            new Regex(@"\x22(.*?)\x22"), //in speech marks
            new Regex(@"(TRUE|FALSE)", RegexOptions.IgnoreCase), //boolean
            new Regex(@"(?<![0-9A-Za-z_)])[+-]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?"), //real
            new Regex(@"\b[@$a-zA-Z_][a-zA-Z0-9_]*\b"), //variable name
            new Regex(@"([0-9]+)"), //unsigned integer
            new Regex(@"0x([0-9A-Fa-f]+)"), //hex string eg 0xADF0A1
            new Regex(@"0b([01]+)"), //binary string eg 0b0101
            new Regex(@"(@?\b\w+)\[\]"), //variable[]  whole array
            new Regex(@"([@$]?\b\w+)\[([0-9]+)\]"), //variable[#] 1d
            new Regex(@"(@?\b\w+)\[([0-9]+)\.\.([0-9]+)\]"), //variable[#..#] 1d
            new Regex(@"([@$]?\b\w+)\[([0-9]+)\,([0-9]+)\]"), //variable[#,#] 2d
            new Regex(@"(@?\b\w+)\[([0-9]+)\.\.([0-9]+)\,([0-9]+)\]"), //variable[#..#,#] 2d
            new Regex(@"(@?\b\w+)\[([0-9]+)\,([0-9]+)\.\.([0-9]+)\]"), //variable[#,#..#] 2d
            new Regex(@"(@?\b\w+)\[([0-9]+)\.\.([0-9]+)\,([0-9]+)\.\.([0-9]+)\]") //variable[#..#,#..#] 2d
        };

        //token list of postfix expression
        protected LinkedList<ExpressionToken> PostFixTokens;

        //variable hash table
        protected KeyedList<ExpressionVariable> Variables;

        //has expression been validated
        protected bool m_validated;

        #endregion
       
        #region constructors

        /// <summary>
        /// Starts with no tokens and no variables, so Evaluate throws EmptyExpression and
        /// ToInfixString has nothing to rebuild until FromInfixString or FromPostfixString
        /// succeeds.
        /// </summary>
        public Expression()
        {
            PostFixTokens = new LinkedList<ExpressionToken>();
            Variables = new KeyedList<ExpressionVariable>();
            
            m_validated = false;
        }

        /// <summary>
        /// Builds an expression from infix text and returns null instead of throwing: null comes
        /// back when FromInfixString returns false (null or empty input, or input left empty once
        /// control characters are dropped) and also when tokenise throws ExpressionSyntaxException
        /// or any other exception escapes parsing.
        /// </summary>
        public static Expression TryParseInfix(string expression)
        {
            Expression result = null;

            try
            {
                // A fresh instance is made for each call, so the caller either gets a fully parsed
                // expression or null, never a partly built one.
                result = new Expression();

                if (result.FromInfixString(expression))
                {
                    return result;

                }
                return null;


            }
            catch
            {
                return null;
            }
        }

        #endregion
        
#region private functions

        //tokenise string, returns if succesfull and token list in tokens
        protected static bool tokenise(string input, bool removewhitespace, out LinkedList<ExpressionToken> tokens, bool isinfix)
        {
            // Splits input into tokens by repeated searching: from the current position every
            // pattern in RegularExpressions is tried, the match that starts earliest wins, a
            // strictly longer match wins a tie on start, and scanning resumes just after the
            // winner. Returns false only for null or empty input, or input emptied by the
            // character filter; when no pattern matches anywhere from the current position onward
            // it throws ExpressionSyntaxException. isinfix turns on the rule that refuses a
            // Numeric match right after certain tokens.
            ExpressionTokenType types;
            ExpressionTokenType matchtype;
            string remove = "";

            Match m = null;

            int i;
            
            // tokens is assigned before any early return, as an out parameter must be, so a false
            // result still hands the caller an empty list rather than nothing.
            tokens = new LinkedList<ExpressionToken>();

            // The null test comes after the empty test, but string == tolerates null, so a null
            // input still reaches the second test and returns false.
            if (input == "" || input == null) return false;

            // Builds a filtered copy of the input. With removewhitespace, every character at or
            // below the space character is dropped, space included. Without it, control characters
            // are dropped but space and tab stay. For example, "1 +\r\n2" becomes "1 +2" when
            // removewhitespace is false.
            for (i = 0; i < input.Length; i++)
            {
                if (removewhitespace && input[i] <= ' ') continue;
                if (!removewhitespace && input[i] <= ' ' && input[i] != ' ' && input[i] != '\t') continue;

                remove += input[i];
            }

            // From here on positions refer to this filtered text, so the index carried by the
            // syntax exception below counts characters of the filtered string, not of the caller's
            // original text.
            input = remove;
            string s = remove;
            // Input made only of control characters ends up empty here and returns false exactly
            // like empty input.
            if (s == "" || s == null) return false;

            // flag starts true so a Numeric match is accepted as the very first token; it is
            // recomputed after every token that is added.
            bool flag = true;
            i = 0;

            Match first;
            Regex rx;

            // Each pass adds one token. Regex.Match(s, i) searches forward rather than anchoring
            // at i, so characters that no pattern covers, such as spaces kept by the filter, lie
            // in the gap before the earliest match and are passed over.
            while (i < s.Length)
            {
                // matchtype and first are reset on each pass; if first is still null after the
                // inner loop, no pattern matched anywhere ahead of i.
                matchtype = 0;
                first = null;

                // Walks the token types from Add upward and uses each one's integer value as an
                // index into RegularExpressions, so the array order must stay aligned with the
                // ExpressionTokenType values; inserting or reordering a pattern on either side
                // changes the type each match is labelled with.
                for (types = ExpressionTokenType.Add; (int)types < RegularExpressions.Length; types = types + 1)
                {
                    rx = RegularExpressions[(int)types];

                    m = rx.Match(s, i);

                    bool savefirst = false;

                    if (m.Success)
                    {
                        // An earlier start always replaces the current choice, and at the same
                        // start only a strictly longer match does, so equal-length ties keep the
                        // pattern listed first. "<=" beats the shorter "<" pattern. "TRUE" fits
                        // both the boolean and the variable-name patterns with length 4, so the
                        // boolean entry, listed first, is kept. "TRUEX" goes to the variable-name
                        // pattern, one character longer. "0x1F" goes to the hex pattern, longer
                        // than the lone "0" the number patterns find.
                        if (first != null)
                        {
                            if (m.Index <= first.Index)
                                if (m.Length > first.Length) savefirst = true;

                            if (m.Index < first.Index) savefirst = true;
                            
                        }
                        else
                        {
                            // The first successful pattern of the pass is taken unconditionally as
                            // the provisional winner for the later patterns to beat.
                            savefirst = true;
                        }
                    }

                    if (savefirst)
                    {
                        // In infix mode a Numeric candidate is refused while flag is false, so it
                        // never becomes the winner and the choice falls to the other patterns; the
                        // comment below describes when flag is set.
                        if (!(isinfix && types == ExpressionTokenType.Numeric && (flag == false)))
                        {
                            matchtype = types;
                            first = m;
                        }
                    }
                }

                // Reached when nothing matches anywhere from i to the end of the filtered text; i
                // is where that failed search began.
                if (first == null) throw new ExpressionSyntaxException(input, i);

                tokens.AddLast(new ExpressionToken(matchtype, first));
                // Records whether the token just added is grammar other than a closing bracket,
                // which decides whether the next "+" or "-" may start a signed number.
                flag = tokens.Last.Value.IsGrammar && matchtype != ExpressionTokenType.CloseBracket;

                // Scanning resumes just after the chosen match, not after i, so each token starts
                // where its regex matched. Trailing spaces and tabs match no pattern, so scanning
                // ends before them.
                i = first.Index + first.Length;
                // For "1+2  " the trimmed length is 3, so once the token "2" ends at index 3 the
                // loop stops instead of searching the two trailing spaces.
                if (i >= s.TrimEnd(' ', '\t').Length) break;
            }
            return true;
        }

        /// <summary>
        /// Concatenates each token's ToString with no separator, unlike ToPostFixString, which puts
        /// one space between tokens; a null list gives null and an empty list gives an empty
        /// string.
        /// </summary>
        protected static string makestring(LinkedList<ExpressionToken> tokens)
        {
            string result = "";

            if (tokens == null) return null;

            for(LinkedListNode<ExpressionToken> link = tokens.First;
                link != null;
                link = link.Next)
            {
                result += link.Value.ToString();
            }

            return result;
        }

        /// <summary>
        /// Rebuilds Variables from the postfix tokens: every plain variable and every array
        /// reference becomes an ExpressionVariable built from its bare name. Values stored by an
        /// earlier SetVariableValue belong to the cleared entries, so values must be set again
        /// after each parse.
        /// </summary>
        protected void buildvariabletable()
        {
            Variables.Clear();

            // Walks in postfix order, so entries are appended in the order their tokens appear in
            // the postfix list, not in the written infix order.
            for (LinkedListNode<ExpressionToken> token = PostFixTokens.First; token != null; token = token.Next)
            {
                // The array test is a range check on the enum, so it counts on every array token
                // type lying between Array and Array_X1toX2_Y1toY2 in ExpressionTokenType.
                if (token.Value.Type == ExpressionTokenType.Variable ||
                    ( token.Value.Type >= ExpressionTokenType.Array && token.Value.Type <= ExpressionTokenType.Array_X1toX2_Y1toY2))
                {
                    string name = token.Value.Text;

                    //dereference

                    ExpressionVariableReferenceType referencetype = ExpressionVariableReferenceType.Scaled;

                    // A leading @ or $ only selects how the value is referenced and is then
                    // stripped, so "@x", "$x" and "x" all produce the name "x"; resolvevariable
                    // strips the same prefixes, so both sides compare bare names.
                    if (name[0] == '@') //no conversion
                    {
                        referencetype = ExpressionVariableReferenceType.Unscaled;
                        name = name.Substring(1);

                    }
                    else if (name[0] == '$') //retrieve as string
                    {
                        referencetype = ExpressionVariableReferenceType.Text;
                        name = name.Substring(1);
                    }

                    ExpressionVariable variable = null;

                    // A token covering a single cell, with width and height both 1, gets the plain
                    // constructor; ranges and whole arrays also record OffsetX, OffsetY, Width and
                    // Height, the same four values resolvevariable compares at evaluation time.
                    if (token.Value.Width == 1 && token.Value.Height == 1)
                    {
                        variable = new ExpressionVariable(name, referencetype);
                    }
                    else
                    {
                        variable = new ExpressionVariable(name, referencetype,
                                                          token.Value.OffsetX, token.Value.OffsetY,
                                                          token.Value.Width, token.Value.Height);
                    }
                    
                    if (variable != null)
                    {

                        // Keyed by variable.Name, built from the stripped name, which is the key
                        // SetVariableValue later looks up.
                        Variables.AddLast(variable.Name, variable, true);
                    }
                } 
            }
        }
        
        /// <summary>
        /// Lists each variable's ToString on its own line, each followed by "\n", in table order;
        /// an empty table gives an empty string.
        /// </summary>
        public string DumpVariableTable()
        {
            string result = "";
            LinkedListNode<ExpressionVariable> item;

            for (item = Variables.First; item != null; item = item.Next)
            {
                result += item.Value.ToString();
                result += "\n";
            }
            return result;
        }

#endregion

#region public functions

        /// <summary>
        /// Converts infix text to postfix with an operator stack: operands go straight to
        /// PostFixTokens, while operators wait on the stack and move to the output when a later
        /// operator of equal or lower precedence arrives, a closing bracket or separator is met, or
        /// the input ends. Returns false only when tokenise finds nothing to tokenise; syntax
        /// errors arrive as exceptions from tokenise. On success the variable table is rebuilt from
        /// the new tokens.
        /// </summary>
        public bool FromInfixString(string infixexpression)
        {
            LinkedList<ExpressionToken> inputtokens = new LinkedList<ExpressionToken>();
            LinkedListNode<ExpressionToken> ltoken;
            
            //use an operator stack for infix expression parsing
            Stack<ExpressionToken> operators = new Stack<ExpressionToken>();

            // PostFixTokens is replaced before tokenising, so a failed parse leaves it empty;
            // Variables keeps the previous table until a parse succeeds.
            m_validated = false;
            PostFixTokens = new LinkedList<ExpressionToken>();

            // Whitespace is kept and isinfix is true, so the Numeric rule in tokenise applies to
            // this text.
            if (!tokenise(infixexpression, false, out inputtokens, true))
            {
                return false;
            }
            
            //iterate through the input
            for (ltoken = inputtokens.First; ltoken != null; ltoken = ltoken.Next)
            {
                // Function tokens also take this branch, so they are pushed and popped by the same
                // precedence rule as the arithmetic operators.
                if (ltoken.Value.IsOperator)
                {
                    //in order of highest precedence to lowest.  if lower, than put operator on stack.  keep going til we reach an open bracket, or there is nothing left on the stack                    
                    while (operators.Count > 0)
                    {
                        // Pops while the top is not an open bracket and its Precedence is not
                        // lower than the new operator's, so equal precedence pops first and chains
                        // group from the left. With equal Precedence on both minus tokens, "a-b-c"
                        // yields a b - c -. If Multiply has a higher Precedence than Add, "1+2*3"
                        // keeps + under * and yields 1 2 3 * +.
                        if (operators.Peek().Type == ExpressionTokenType.OpenBracket || (operators.Peek().Precedence < ltoken.Value.Precedence)) break;
                        PostFixTokens.AddLast(operators.Pop());
                    }

                    // The new operator now waits on the stack until a later operator, bracket,
                    // separator or the end of input releases it.
                    operators.Push(ltoken.Value); //push

                    // The function token's pattern includes its opening bracket, so no separate
                    // open-bracket token arrives; this pushed marker stands in for it. For
                    // "f(1,2)": push f and a marker, output 1, the comma pops the marker and
                    // pushes a fresh one, output 2, the closing bracket pops that marker, and the
                    // final loop outputs f, giving 1 2 f.
                    if (ltoken.Value.Type == ExpressionTokenType.Function)
                    {
                        //push open bracket too
                        operators.Push(new ExpressionToken(ExpressionTokenType.OpenBracket));
                    }
                   
                    continue;
                }

                // Tokens that are not operators: brackets and separators steer the stack here, and
                // every other type falls out of the switch and is appended as an operand.
                switch (ltoken.Value.Type)
                {
                    case ExpressionTokenType.OpenBracket:
                        // An open bracket is a barrier: the pop loop above stops at it, so
                        // operators outside the bracket stay put until it is closed.
                        operators.Push(ltoken.Value); //push open bracket marker onto the stack
                        continue;

                    // A separator or closing bracket moves every operator above the nearest marker
                    // into the output and discards that marker. A separator then pushes a new
                    // marker because the argument list is still open. A closing bracket leaves the
                    // marker gone, exposing the function or operator beneath it.
                    case ExpressionTokenType.Seperator:
                    case ExpressionTokenType.CloseBracket:

                            while (operators.Count > 0)
                            {
                                ExpressionToken top = operators.Pop();

                                // The loop stops at the first marker it removes; everything popped
                                // before that reaches the output in stack order, top first.
                                if (top.Type == ExpressionTokenType.OpenBracket ||
                                    top.Type == ExpressionTokenType.Seperator)
                                {
                                    if (ltoken.Value.Type == ExpressionTokenType.Seperator) //seperator make sure there is still an open bracket on the stack
                                        operators.Push(new ExpressionToken(ExpressionTokenType.OpenBracket));
                                    break;
                                }

                                else
                                {
                                    PostFixTokens.AddLast(top);
                                }
                            }

                        continue;
                }

                //operand so just add to list

                PostFixTokens.AddLast(ltoken.Value);
            }

            //pop result off of stack
            while (operators.Count > 0)
            {
                // Operators still waiting after the last token go out top first; since each push
                // first pops anything of equal or higher precedence, the top holds the most
                // tightly binding operator.
                PostFixTokens.AddLast(operators.Pop());
            }

            // Runs only after a successful conversion, so the table always describes the tokens
            // now stored in PostFixTokens.
            buildvariabletable();
            return true;
        }

        /// <summary>
        /// Takes text already in postfix order and stores its tokens as read, with no reordering
        /// and no check that operands and operators balance. The infix Numeric rule is off, so a
        /// Numeric token is accepted after any token, as in "1 2 +".
        /// </summary>
        public bool FromPostfixString(string postfixexpression)
        {
            m_validated = false;
            PostFixTokens = new LinkedList<ExpressionToken>();

            // tokenise writes straight into PostFixTokens through the out parameter; on a false
            // return that is a fresh empty list.
            if (!tokenise(postfixexpression, false, out PostFixTokens, false))
            {
                return false;
            }

            buildvariabletable();

            return true;
        }

        /// <summary>
        /// Joins token texts with exactly one space between tokens and none at either end; an empty
        /// list gives an empty string.
        /// </summary>
        public string ToPostFixString()
        {
            string result = "";

            LinkedListNode<ExpressionToken> link;
            
            link = PostFixTokens.First;

            while (link != null)
            {
                result += link.Value.ToString();
                link = link.Next;

                if (link != null) result += " ";
            }

            return result;
        }

        /// <summary>
        /// Rebuilds infix text from the postfix list with a stack of strings: each operand's text
        /// is pushed, and each operator pops its one or two arguments and pushes the combined text.
        /// Binary results are wrapped in brackets except for the final token, so the tokens 1 2 3 *
        /// + become "1 + (2 * 3)". Needs a non-empty, well-formed list, since the result is read
        /// from the first remaining string.
        /// </summary>
        public string ToInfixString()
        {
            LinkedListNode<ExpressionToken> tokenlink;
            
            LinkedList<string> operandtext = new LinkedList<string>();

            string leftoperand, rightoperand;

            string expressiontext = "";

            for (tokenlink = PostFixTokens.First; tokenlink != null; tokenlink = tokenlink.Next)
            {
                #region handle operand
                if (tokenlink.Value.IsOperand)
                {
                    operandtext.AddLast(tokenlink.Value.ToString());
                    continue;
                }
                #endregion

                #region handle operator
                if (tokenlink.Value.IsOperator)
                {
                    string newexpression = "";
                    
                    // OperatorArguments decides how many strings to pop; for a binary operator the
                    // left operand is the second string from the end and the right operand the
                    // last, so "a b -" becomes "a - b".
                    switch (tokenlink.Value.OperatorArguments)
                    {
                        case 1: //unary
                            leftoperand = operandtext.Last.Value;
                            operandtext.RemoveLast();

                            // A unary operator is written directly before its operand with no
                            // space; for a function token a closing bracket is appended after the
                            // single argument.
                            newexpression = tokenlink.Value.ToString() + leftoperand;

                            if (tokenlink.Value.Type == ExpressionTokenType.Function)
                            {
                                newexpression += ')';
                            } 

                            break;

                        case 2: //binary
                            leftoperand = operandtext.Last.Previous.Value;
                            rightoperand = operandtext.Last.Value;

                            // The second-to-last node is removed before the last; done the other
                            // way round, Last.Previous would by then point one entry further down
                            // and remove the wrong string.
                            operandtext.Remove(operandtext.Last.Previous);
                            operandtext.RemoveLast();

                            // Comparing node references tells whether this operator is the last
                            // token, the outermost operation, which alone is left unbracketed;
                            // every inner binary result is bracketed even where precedence makes
                            // it unnecessary, as in "(a * b) + c".
                            if (tokenlink != PostFixTokens.Last)
                            {
                                newexpression = '(' + leftoperand + " " + tokenlink.Value.ToString() + " " + rightoperand + ')';
                            }
                            else
                            {
                                newexpression = leftoperand + " " + tokenlink.Value.ToString() + " " + rightoperand;
                            }
                            break;
                    }

                    operandtext.AddLast(newexpression);
                    continue;
                }
                #endregion
            }
            // For a well-formed list exactly one string remains here, so First and Last are the
            // same entry.
            expressiontext = operandtext.First.Value;
            return expressiontext;

        }

        //evaluate code
        public T Evaluate<T>()
        {
            // Converts the untyped result with Convert.ChangeType, so T must be reachable through
            // IConvertible: a long 7 becomes 7 as int, and a double 2.5 requested as int becomes 2
            // because Convert rounds halves to the nearest even number.
            object result = Evaluate();
            return (T)Convert.ChangeType(result, typeof(T));
        }

        /// <summary>
        /// Runs the postfix list on a value stack held in a LinkedList: operands become long,
        /// double, string, bool or a variable's stored value and are pushed, and each operator
        /// removes its arguments from the end, computes through an op_ method and pushes the
        /// result. Both operands are computed before their operator runs, so &amp;&amp; and || do
        /// not short-circuit: an unresolved variable on either side throws even when the left side
        /// alone would decide.
        /// </summary>
        public object Evaluate()
        {
            #region sanity check
            // Checked first so an unparsed or emptied expression fails with the EmptyExpression
            // code instead of reading from an empty stack at the end.
            if (PostFixTokens.Count == 0)
            {
                throw new ExpressionEvaluationException(ExpressionEvaluationResult.EmptyExpression,
                                                        "Expression is empty.");
            }
            #endregion

            LinkedListNode<ExpressionToken> tokenlink;
            LinkedList<object> evaluationstack = new LinkedList<object>();

            object operand;
            object leftoperand, rightoperand, temp;

            for (tokenlink = PostFixTokens.First; tokenlink != null; tokenlink = tokenlink.Next)
            {
                #region handle operand
                if (tokenlink.Value.IsOperand)
                {
                    operand = null;

                    // convert string value to number type, doesn't really matter which type, object is a disguised number until
                    // proven otherwise

                    switch (tokenlink.Value.Type)
                    {
                        //convert numerical text into a number.  it doesnt matter if we convert it into a double or long as long as
                        // it appears in the correct hierarchy when we come to evaluation

                        case ExpressionTokenType.Numeric:
                            // Numeric text is read through RealValue and pushed as a double, while
                            // the integer kinds below become Int64; the op_ methods choose long or
                            // double arithmetic from these runtime types, so 7 and 2 pushed as
                            // longs give 3.5 under division but 1 under modulus.
                            double r = 0;
                            r = tokenlink.Value.RealValue;
                            operand = r;
                            break;

                        case ExpressionTokenType.Decimal:
                        case ExpressionTokenType.Hexadecimal:
                        case ExpressionTokenType.Binary:

                            Int64 l = 0;
                            l = tokenlink.Value.IntegerValue;
                            operand = l;

                            break;

                        case ExpressionTokenType.String:
                            string s = new string('\0', 0);
                            s = tokenlink.Value.Text;
                            operand = s;
                            break;

                        // Boolean tokens push a bool, which only the bitwise, logical, equality
                        // and inequality operators accept; arithmetic and ordering comparisons
                        // throw on it.
                        case ExpressionTokenType.Boolean:
                            bool b = false;
                            b = tokenlink.Value.BooleanValue;
                            operand = b;
                            break;

                        // Every variable form, plain or array slice, is looked up by its text
                        // together with the offsets and size recorded on the token, which must
                        // equal those stored by buildvariabletable.
                        case ExpressionTokenType.Variable:
                        case ExpressionTokenType.Array:
                        case ExpressionTokenType.Array_X:
                        case ExpressionTokenType.Array_X1toX2:
                        case ExpressionTokenType.Array_X_Y:
                        case ExpressionTokenType.Array_X1toX2_Y:
                        case ExpressionTokenType.Array_X_Y1toY2:
                        case ExpressionTokenType.Array_X1toX2_Y1toY2:
                            operand = resolvevariable(tokenlink.Value.Text, tokenlink.Value.OffsetX, tokenlink.Value.OffsetY, tokenlink.Value.Width, tokenlink.Value.Height);
                            break;
                    }

                    // A null operand comes from a variable with no stored value or no matching
                    // entry, or from a token type the switch does not list, and stops evaluation
                    // with VariableValueNotFound.
                    if (operand == null)
                    {
                        throw new ExpressionEvaluationException(ExpressionEvaluationResult.VariableValueNotFound,
                                                                string.Format("Variable value '{0}' not resolved. Cannot evaluate.", tokenlink.Value.ToString()));
                    }
                    evaluationstack.AddLast(operand);

                    continue;
                }
                #endregion

                #region handle operator
                if (tokenlink.Value.IsOperator)
                {
                    leftoperand = null;
                    rightoperand = null;

                    // The binary case takes the second value from the end as the left operand and
                    // the last as the right, preserving written order, so "8 2 -" computes 8 - 2 =
                    // 6 rather than -6; a unary operator leaves rightoperand null.
                    switch (tokenlink.Value.OperatorArguments)
                    {
                        case 1: //unary

                            leftoperand = evaluationstack.Last.Value;
                            evaluationstack.RemoveLast();

                            break;

                        case 2: //binary

                            leftoperand = evaluationstack.Last.Previous.Value;
                            rightoperand = evaluationstack.Last.Value;

                            // The left operand's node is removed first, then the last node; in the
                            // reverse order Last.Previous would by then name the value beneath
                            // both operands.
                            evaluationstack.Remove(evaluationstack.Last.Previous);
                            evaluationstack.RemoveLast();

                            break;
                    }
                    
                    temp = null;
                    
                    // Dispatches on the token type; each op_ method throws a plain Exception when
                    // it has no branch for the runtime types it received, for example a string and
                    // a number given to op_add.
                    switch (tokenlink.Value.Type)
                    {
                        case ExpressionTokenType.Add: temp = op_add(leftoperand, rightoperand); break;
                        case ExpressionTokenType.Subtract: temp = op_subtract(leftoperand, rightoperand); break;
                        case ExpressionTokenType.Divide: temp = op_divide(leftoperand, rightoperand); break;
                        case ExpressionTokenType.Multiply: temp = op_multiply(leftoperand, rightoperand); break;
                        case ExpressionTokenType.Power: temp = op_power(leftoperand, rightoperand); break;
                        case ExpressionTokenType.Modulus: temp = op_modulus(leftoperand, rightoperand); break;
                        case ExpressionTokenType.BitAnd: temp = op_bitand(leftoperand, rightoperand); break;
                        case ExpressionTokenType.BitOr: temp = op_bitor(leftoperand, rightoperand); break;
                        case ExpressionTokenType.BitXor: temp = op_bitxor(leftoperand, rightoperand); break;
                        case ExpressionTokenType.BitNot: temp = op_bitnot(leftoperand); break;
                        case ExpressionTokenType.LogicalAnd: temp = op_logicaland(leftoperand, rightoperand); break;
                        case ExpressionTokenType.LogicalOr: temp = op_logicalor(leftoperand, rightoperand); break;
                        case ExpressionTokenType.LogicalEqual: temp = op_equals(leftoperand, rightoperand); break;
                        case ExpressionTokenType.LogicalNotEqual: temp = op_notequals(leftoperand, rightoperand); break;
                        case ExpressionTokenType.LogicalLess: temp = op_lessthan(leftoperand, rightoperand); break;
                        case ExpressionTokenType.LogicalLessEqual: temp = op_lessthanorequal(leftoperand, rightoperand); break;
                        case ExpressionTokenType.LogicalMore: temp = op_morethan(leftoperand, rightoperand); break;
                        case ExpressionTokenType.LogicalMoreEqual: temp = op_morethanorequal(leftoperand, rightoperand); break;
                        case ExpressionTokenType.Function: break;
                    }

                    evaluationstack.AddLast(temp);
                    continue;

                }
                #endregion
            }

            // A well-formed list leaves exactly one value on the stack, so the bottom entry is the
            // result.
            return evaluationstack.First.Value;
        }

        /// <summary>
        /// Wraps Evaluate: on any exception returns null and hands the exception out through e; e
        /// is null whenever Evaluate returned normally.
        /// </summary>
        public object TryEvaluate(out Exception e)
        {
            try
            {
                e = null;
                return Evaluate();
            }
            catch (Exception ex)
            {
                e = ex;
                return null;
            }
        }
        /// <summary>
        /// Same as the overload above but discards the exception, so the caller sees only the null
        /// return.
        /// </summary>
        public object TryEvaluate()
        {
            try
            {
                return Evaluate();
            }
            catch (Exception ex)
            {
                ex.ToString();
                return null;
            }
        }

        //resolve variable name to value
        protected object resolvevariable(string name, int x, int y, int width, int height)
        {
            // Strips a leading @ or $ from the token text as buildvariabletable did, then scans
            // Variables in order and returns the Value of the first entry whose name, offsets,
            // width and height all equal the token's; returns null when none matches.
            LinkedListNode<ExpressionVariable> var;

            if (name[0] == '@' || name[0] == '$') name = name.Substring(1);
            
            for (var = Variables.First; var != null; var = var.Next)
            {
                // All five fields must match exactly; a token whose offsets or size differ from
                // every stored entry finds nothing, and Evaluate then reports the variable as
                // unresolved.
                if (var.Value.Name == name && var.Value.OffsetX == x &&
                    var.Value.OffsetY == y && var.Value.Width == width &&
                    var.Value.Height == height)
                {
                    return var.Value.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks the name up in the table built at parse time and stores o as its value; returns
        /// false when no such variable exists, which includes every call made before a parse. Pass
        /// the name without its @ or $ prefix, because the table holds stripped names.
        /// </summary>
        public bool SetVariableValue<T>(string name, T o)
        {
            ExpressionVariable v = Variables.Get(name);
            if (v == null) return false;

            v.Value = o;

            return true;
        }

        #endregion

        #region operator functions

        /// <summary>
        /// Adds by runtime type. long + long stays long and wraps on overflow in C#'s default
        /// unchecked context. Any mix of long and double gives a double, so 2 + 0.5 = 2.5. Two
        /// matrices use the matrix + operators. A scalar with a matrix, or any string or bool, has
        /// no branch and reaches the throw.
        /// </summary>
        protected object op_add(object a, object b)
        {
            #region long
            if (a is long)
            {
                if (b is long) //long + long = long
                {
                    return (long)a + (long)b;
                }
                if (b is double) //long + double = double
                {
                    return (long)a + (double)b;
                }
            }
            #endregion

            #region double
            if (a is double)
            {
                if (b is long) //double + long = double
                {
                    return (double)a + (long)b;
                }
                if (b is double) //double + double = double
                {
                    return (double)a + (double)b;
                }
            }
            #endregion

            #region LongMatrix
            if (a is LongMatrix)
            {
                if (b is LongMatrix)
                {
                    return (LongMatrix)a + (LongMatrix)b;
                }
                if (b is DoubleMatrix)
                {
                    return (LongMatrix)a + (DoubleMatrix)b;
                }
            }
            #endregion

            #region DoubleMatrix
            if (a is DoubleMatrix)
            {
                if (b is LongMatrix)
                {
                    return (DoubleMatrix)a + (LongMatrix)b;
                }
                if (b is DoubleMatrix)
                {
                    return (DoubleMatrix)a + (DoubleMatrix)b;
                }
                
            }
            #endregion

            throw new System.Exception("Exception.op_add not handled.");
        }

        /// <summary>
        /// Same type rules as op_add: long - long stays long, a mix with double gives a double (5 -
        /// 7.5 = -2.5), and matrix pairs use the matrix - operators; scalar-matrix pairs and
        /// non-numeric operands throw.
        /// </summary>
        protected object op_subtract(object a, object b)
        {
            #region long
            if (a is long)
            {
                if (b is long) //long - long = long
                {
                    return (long)a - (long)b;
                }

                if (b is double) //long - double = double
                {
                    return (long)a - (double)b;
                }
            }
            #endregion
            #region double
            if (a is double)
            {
                if (b is long) //double - long = double
                {
                    return (double)a - (long)b;
                }
                if (b is double) //double - double = double
                {
                   return (double)a - (double)b;
                }
            }
            #endregion

            #region LongMatrix
            if (a is LongMatrix)
            {
                if (b is LongMatrix)
                {
                    return (LongMatrix)a - (LongMatrix)b;
                }
                if (b is DoubleMatrix)
                {
                    return (LongMatrix)a - (DoubleMatrix)b;
                }
            }
            #endregion

            #region DoubleMatrix
            if (a is DoubleMatrix)
            {
                if (b is LongMatrix)
                {
                    return (DoubleMatrix)a - (LongMatrix)b;
                }
                if (b is DoubleMatrix)
                {
                    return (DoubleMatrix)a - (DoubleMatrix)b;
                }
            }
            #endregion

            throw new System.Exception("Exception.op_subtract not handled.");
        }

        /// <summary>
        /// Scalar division never stays integral. long / long casts the left operand to double
        /// first, so 7 / 2 gives 3.5, and 1 / 0 gives positive infinity rather than
        /// DivideByZeroException. Scalars and matrices can also be mixed, each under a shape test
        /// checked below.
        /// </summary>
        protected object op_divide(object a, object b)
        {
            #region long
            if (a is long)
            {
                if (b is long) //long / long = double
                {
                    return (double)(long)a / (long)b;
                }

                if (b is double) //long / double = double
                {
                    return (long)a / (double)b;
                }

                // A scalar on the left is accepted only when the matrix has one row; the scalar is
                // wrapped with the single-value LongMatrix constructor and the matrix / operator
                // does the work.
                if (b is LongMatrix && ((LongMatrix)b).NumberRows == 1) //10/[[1,2],[3,4]] LongMatrix
                {
                    //only defined for a[1,1] matrix
                    LongMatrix aa = new LongMatrix((long)a);

                    return aa / (LongMatrix)b;
                }

                // A long meeting a DoubleMatrix is converted to double and wrapped in a
                // DoubleMatrix, under the same one-row test.
                if (b is DoubleMatrix && ((DoubleMatrix)b).NumberRows == 1) //10/[[1,2],[3,4]] DoubleMatrix
                {
                    //only defined for a[1,1] matrix
                    DoubleMatrix aa = new DoubleMatrix((double)(long)a);

                    return aa / (DoubleMatrix)b;
                }
            }
            #endregion
            #region double
            if (a is double)
            {
                if (b is long) //double / long = double
                {
                    return (double)a / (long)b;
                }
                if (b is double) //double / double = double
                {
                    return (double)a / (double)b;
                }

                // With a double on the left the wrapper is always a DoubleMatrix, whether the
                // right-hand matrix holds longs or doubles.
                if (b is LongMatrix && ((LongMatrix)b).NumberRows == 1) //10.0/[[1,2],[3,4]] LongMatrix
                {
                    //only defined for a[1,1] matrix
                    DoubleMatrix aa = new DoubleMatrix((double)a);

                    return aa / (LongMatrix)b;
                }

                if (b is DoubleMatrix && ((DoubleMatrix)b).NumberRows == 1) //10.0/[[1,2],[3,4]] DoubleMatrix
                {
                    //only defined for a[1,1] matrix
                    DoubleMatrix aa = new DoubleMatrix((double)a);

                    return aa / (DoubleMatrix)b;
                }
            }
            #endregion

            #region LongMatrix
            if (a is LongMatrix)
            {
                if (b is LongMatrix)
                {
                    return (LongMatrix)a / (LongMatrix)b;
                }
                if (b is DoubleMatrix)
                {
                    return (LongMatrix)a / (DoubleMatrix)b;
                }
                // The reverse order, matrix / scalar, needs the matrix to have one column instead
                // of one row; a long divisor is wrapped in a LongMatrix and a double divisor in a
                // DoubleMatrix.
                if (b is long && ((LongMatrix)a).NumberColumns == 1)
                {
                    LongMatrix bb = new LongMatrix((long)b);
                    return (LongMatrix)a / bb;
                }
                if (b is double && ((LongMatrix)a).NumberColumns == 1)
                {
                    DoubleMatrix bb = new DoubleMatrix((double)b);
                    return (LongMatrix)a / bb;
                }

            }
            #endregion

            #region DoubleMatrix
            if (a is DoubleMatrix)
            {
                if (b is LongMatrix)
                {
                    return (DoubleMatrix)a / (LongMatrix)b;
                }
                if (b is DoubleMatrix)
                {
                    return (DoubleMatrix)a / (DoubleMatrix)b;
                }
                // Same one-column test for a DoubleMatrix; a long divisor is converted to double
                // first so both operands are DoubleMatrix.
                if (b is long && ((DoubleMatrix)a).NumberColumns == 1)
                {
                    DoubleMatrix bb = new DoubleMatrix((double)(long)b);
                    return (DoubleMatrix)a / bb;
                }
                if (b is double && ((DoubleMatrix)a).NumberColumns == 1)
                {
                    DoubleMatrix bb = new DoubleMatrix((double)b);
                    return (DoubleMatrix)a / bb;
                }

            }
            #endregion


            // Every other pairing ends here, including a matrix whose shape fails the one-row or
            // one-column test and any string or bool operand.
            throw new System.Exception("Exception.op_divide not handled.");
        }

        /// <summary>
        /// Follows op_divide's layout, but long * long stays long (6 * 7 = 42) and may wrap on
        /// overflow, while any double operand makes the result a double. Scalar-matrix products use
        /// the same wrapping and shape tests: one row when the scalar is on the left, one column
        /// when it is on the right.
        /// </summary>
        protected object op_multiply(object a, object b)
        {
            #region long
            if (a is long)
            {
                if (b is long) //long * long = long
                {
                    return (long)a * (long)b;
                }
                if (b is double) //long * double = double
                {
                    return (long)a * (double)b;
                }

                // For example 10 * m with a one-row LongMatrix m becomes LongMatrix(10) * m; a
                // two-row m skips every branch and reaches the throw.
                if (b is LongMatrix && ((LongMatrix)b).NumberRows == 1) //10*[[1,2],[3,4]] LongMatrix
                {
                    //only defined for a[1,1] matrix
                    LongMatrix aa = new LongMatrix((long)a);

                    return aa * (LongMatrix)b;
                }

                if (b is DoubleMatrix && ((DoubleMatrix)b).NumberRows == 1) //10*[[1,2],[3,4]] DoubleMatrix
                {
                    //only defined for a[1,1] matrix
                    DoubleMatrix aa = new DoubleMatrix((double)(long)a);

                    return aa * (DoubleMatrix)b;
                }
            }
            #endregion
            #region double
            if (a is double)
            {
                if (b is long) //double * long = double
                {
                    return (double)a * (long)b;
                }
                if (b is double) //double * double = double
                {
                    return (double)a * (double)b;
                }

                if (b is LongMatrix && ((LongMatrix)b).NumberRows == 1) //10.0*[[1,2],[3,4]] LongMatrix
                {
                    //only defined for a[1,1] matrix
                    DoubleMatrix aa = new DoubleMatrix((double)a);

                    return aa * (LongMatrix)b;
                }

                if (b is DoubleMatrix && ((DoubleMatrix)b).NumberRows == 1) //10.0*[[1,2],[3,4]] DoubleMatrix
                {
                    //only defined for a[1,1] matrix
                    DoubleMatrix aa = new DoubleMatrix((double)a);

                    return aa * (DoubleMatrix)b;
                }
            }
            #endregion

            #region LongMatrix
            if (a is LongMatrix)
            {
                if (b is LongMatrix)
                {
                    return (LongMatrix)a * (LongMatrix)b;
                }
                if (b is DoubleMatrix)
                {
                    return (LongMatrix)a * (DoubleMatrix)b;
                }
                // m * 10 needs m to have one column, the mirror of the one-row test used when the
                // scalar comes first.
                if (b is long && ((LongMatrix)a).NumberColumns == 1)
                {
                    LongMatrix bb = new LongMatrix((long)b);
                    return (LongMatrix)a * bb;
                }
                if (b is double && ((LongMatrix)a).NumberColumns == 1)
                {
                    DoubleMatrix bb = new DoubleMatrix((double)b);
                    return (LongMatrix)a * bb;
                }

            }
            #endregion

            #region DoubleMatrix
            if (a is DoubleMatrix)
            {
                if (b is LongMatrix)
                {
                    return (DoubleMatrix)a * (LongMatrix)b;
                }
                if (b is DoubleMatrix)
                {
                    return (DoubleMatrix)a * (DoubleMatrix)b;
                }
                if (b is long && ((DoubleMatrix)a).NumberColumns == 1)
                {
                    DoubleMatrix bb = new DoubleMatrix((double)(long)b);
                    return (DoubleMatrix)a * bb;
                }
                if (b is double && ((DoubleMatrix)a).NumberColumns == 1)
                {
                    DoubleMatrix bb = new DoubleMatrix((double)b);
                    return (DoubleMatrix)a * bb;
                }

            }
            #endregion

            throw new System.Exception("Exception.op_multiply not handled.");
        }
       
        /// <summary>
        /// Always returns a double from Math.Pow, even for two longs: 2 ^ 10 gives 1024.0 and 2 ^
        /// -1 gives 0.5. Matrices, strings and bools have no branch and throw.
        /// </summary>
        protected object op_power(object a, object b)
        {
            if (a is long)
            {
                if (b is long) //long ^ long = double
                {
                    return System.Math.Pow((long)a, (long)b);
                }

                if (b is double) //long ^ double = double
                {
                    return System.Math.Pow((long)a, (double)b);
                }
            }

            if (a is double)
            {
                if (b is long) //double ^ long = double
                {
                        return System.Math.Pow((double)a, (long)b);
                }
                if (b is double) //double ^ double = double
                {
                    return System.Math.Pow((double)a, (double)b);

                }
            }
            
            throw new System.Exception("Exception.op_power not handled.");
        }
      
        /// <summary>
        /// long % long stays long and takes the sign of the dividend, so -7 % 3 gives -1, while 7 %
        /// 0 throws DivideByZeroException. With a double involved the result is a double, and 7 %
        /// 0.0 gives NaN. Scalar-matrix pairs use the same wrapping and row or column tests as
        /// op_divide.
        /// </summary>
        protected object op_modulus(object a, object b)
        {
            #region long
            if (a is long)
            {
                if (b is long) //long % long = long
                {
                    return (long)a % (long)b;
                }

                if (b is double) //long % double = double
                {
                    return (long)a % (double)b;
                }

                if (b is LongMatrix && ((LongMatrix)b).NumberRows == 1) //10%[[1,2],[3,4]] longMatrix
                {
                    //only defined for a[1,1] matrix
                    LongMatrix aa = new LongMatrix((long)a);

                    return aa % (LongMatrix)b;
                }

                if (b is DoubleMatrix && ((DoubleMatrix)b).NumberRows == 1) //10%[[1,2],[3,4]] doubleMatrix
                {
                    //only defined for a[1,1] matrix
                    DoubleMatrix aa = new DoubleMatrix((double)(long)a);

                    return aa % (DoubleMatrix)b;
                }
            }
            #endregion

            #region double
            if (a is double)
            {
                if (b is long) //double % long = double
                {
                    return (double)a % (long)b;
                }
                if (b is double) //double % double = double
                {
                    return (double)a % (double)b;
                }

                if (b is LongMatrix && ((LongMatrix)b).NumberRows == 1) //10.0%[[1,2],[3,4]] longMatrix
                {
                    //only defined for a[1,1] matrix
                    DoubleMatrix aa = new DoubleMatrix((double)a);

                    return aa % (LongMatrix)b;
                }

                if (b is DoubleMatrix && ((DoubleMatrix)b).NumberRows == 1) //10.0%[[1,2],[3,4]] doubleMatrix
                {
                    //only defined for a[1,1] matrix
                    DoubleMatrix aa = new DoubleMatrix((double)a);

                    return aa % (DoubleMatrix)b;
                }
            }
            #endregion

            #region LongMatrix
            if (a is LongMatrix)
            {
                if (b is LongMatrix)
                {
                    return (LongMatrix)a % (LongMatrix)b;
                }
                if (b is DoubleMatrix)
                {
                    return (LongMatrix)a % (DoubleMatrix)b;
                }
                // With the matrix on the left, the scalar divisor is wrapped only when the matrix
                // has one column.
                if (b is long && ((LongMatrix)a).NumberColumns == 1)
                {
                    LongMatrix bb = new LongMatrix((long)b);
                    return (LongMatrix)a % bb;
                }
                if (b is double && ((LongMatrix)a).NumberColumns == 1)
                {
                    DoubleMatrix bb = new DoubleMatrix((double)b);
                    return (LongMatrix)a % bb;
                }

            }
            #endregion

            #region DoubleMatrix
            if (a is DoubleMatrix)
            {
                if (b is LongMatrix)
                {
                    return (DoubleMatrix)a % (LongMatrix)b;
                }
                if (b is DoubleMatrix)
                {
                    return (DoubleMatrix)a % (DoubleMatrix)b;
                }
                if (b is long && ((DoubleMatrix)a).NumberColumns == 1)
                {
                    DoubleMatrix bb = new DoubleMatrix((double)(long)b);
                    return (DoubleMatrix)a % bb;
                }
                if (b is double && ((DoubleMatrix)a).NumberColumns == 1)
                {
                    DoubleMatrix bb = new DoubleMatrix((double)b);
                    return (DoubleMatrix)a % bb;
                }

            }
            #endregion
            
            throw new System.Exception("Exception.op_modulus not handled.");
        }
      
        //bitwise and
        protected object op_bitand(object a, object b)
        {
            // Both operands must be of the same kind. Two longs give a bitwise AND (6 & 3 = 2),
            // and two bools give a non-short-circuit AND. Two LongMatrix or two BoolMatrix values
            // use their & operators. A long with a bool, or any double, throws.
            if (a is long && b is long)
            {
                return (long)a & (long)b;
            }

            if (a is bool && b is bool)
            {
                return (bool)a & (bool)b;
            }

            if (a is LongMatrix && b is LongMatrix)
            {
                return (LongMatrix)a & (LongMatrix)b;
            }

            if (a is BoolMatrix && b is BoolMatrix)
            {
                return (BoolMatrix)a & (BoolMatrix)b;
            }            

            throw new System.Exception("Exception.op_bitand not handled.");

        }
        
        //bitwise or
        protected object op_bitor(object a, object b)
        {
            // Same pairing rules as op_bitand with OR: 6 | 3 = 7, and two bools give true when
            // either is true.
            if (a is long && b is long)
            {
                return (long)a | (long)b;
            }

            if (a is bool && b is bool)
            {
                return (bool)a | (bool)b;
            }

            if (a is LongMatrix && b is LongMatrix)
            {
                return (LongMatrix)a | (LongMatrix)b;
            }

            if (a is BoolMatrix && b is BoolMatrix)
            {
                return (BoolMatrix)a | (BoolMatrix)b;
            }

            throw new System.Exception("Exception.op_bitor not handled.");

        }
        
        
        //bitwise xor
        protected object op_bitxor(object a, object b)
        {
            // Same pairing rules with exclusive OR: 6 XOR 3 = 5, and true XOR true is false.
            if (a is long && b is long)
            {
                return (long)a ^ (long)b;
            }

            if (a is bool && b is bool)
            {
                return (bool)a ^ (bool)b;
            }

            if (a is LongMatrix && b is LongMatrix)
            {
                return (LongMatrix)a ^ (LongMatrix)b;
            }

            if (a is BoolMatrix && b is BoolMatrix)
            {
                return (BoolMatrix)a ^ (BoolMatrix)b;
            }
            throw new System.Exception("Exception.op_bitxor not handled.");
        }

        //bitwise not
        protected object op_bitnot(object a)
        {

            // Unary, so the only operand arrives in a. ~5 gives -6 in two's complement. A double
            // is truncated toward zero to a long, complemented and turned back into a double, so
            // 2.7 gives -3.0. A bool is simply negated, so true gives false.
            if (a is long)
            {
                return ~(long)a;
            }

            if (a is double)
            {
                return (double)~(long)(double)a;
            }

            if (a is bool)
            {
                return (((bool)a) ? 0 : 1) != 0;
            }

            if (a is LongMatrix)
            {
                return ~(LongMatrix)a;
            }

            if (a is BoolMatrix)
            {
                return ~(BoolMatrix)a;
            }

            throw new System.Exception("Exception.op_bitnot not handled.");            
        }

        //logical and
        protected object op_logicaland(object a, object b)
        {
            // Treats longs as true when nonzero and always returns a bool: 2 && 0 gives false and
            // 2 && 5 gives true; mixing a long with a bool, or using doubles, throws.
            if (a is long && b is long)
            {
                return (((long)a) != 0 && ((long)b) != 0) ? true : false;
            }

            if (a is bool && b is bool)
            {
                return (((bool)a) && ((bool)b));
            }

            throw new System.Exception("Exception.op_logicaland not handled.");
        }

        //logical or
        protected object op_logicalor(object a, object b)
        {
            // Same rules as op_logicaland with OR: 0 || 0 gives false and 0 || 3 gives true.
            if (a is long && b is long)
            {
                return (((long)a) != 0 || ((long)b) != 0) ? true : false;
            }

            if (a is bool && b is bool)
            {
                return (((bool)a) || ((bool)b));
            }            

            throw new System.Exception("Exception.op_logicalor not handled.");
        }

        //equals
        protected object op_equals(object a, object b)
        {
            #region long
            // Returns a bool for every handled pair. Longs and doubles compare by numeric value,
            // so 1 == 1.0 is true. Strings use C# string equality, ordinal and case-sensitive, so
            // "a" == "A" is false. Pairs with no branch, such as a string against a number or a
            // bool against a long, throw rather than returning false.
            if (a is long)
            {
                if (b is long)
                {
                    // The "? 1 : 0) != 0" form yields the same bool as the comparison itself; it
                    // is boxed into the returned object.
                    return ((long)a == (long)b ? 1 : 0) != 0;
                }

                if (b is double)
                {
                    return ((long)a == (double)b ? 1 : 0) != 0;
                }

                // A number against a matrix is written with the matrix on the left, matching the
                // matrix-first form used in the matrix branches below; equality is symmetric, so
                // the swap does not change the answer.
                if (b is LongMatrix)
                {
                    return ((LongMatrix)b == (long)a ? 1 : 0) != 0;
                }
                
                if (b is DoubleMatrix)
                {
                    return ((DoubleMatrix)b == (long)a ? 1 : 0) != 0;
                }
            }
            #endregion
            #region double
            if (a is double)
            {
                if (b is long)
                {
                    return ((double)a == (long)b ? 1 : 0) != 0;
                }
                if (b is double)
                {
                    return ((double)a == (double)b ? 1 : 0) != 0;
                }

                if (b is LongMatrix)
                {
                    return ((LongMatrix)b == (double)a ? 1 : 0) != 0;
                }

                if (b is DoubleMatrix)
                {
                    return ((DoubleMatrix)b == (double)a ? 1 : 0) != 0;
                }

            }
            #endregion
            #region string
            if (a is string && b is string)
            {
                return ((string)a == (string)b ? 1 : 0) != 0;
            }
            #endregion
            #region bool
            if (a is bool && b is bool)
            {
                return ((bool)a == (bool)b ? 1 : 0) != 0;
            }
            #endregion

            #region LongMatrix
            if (a is LongMatrix)
            {

                if (b is long)
                {
                    return ((LongMatrix)a == (long)b ? 1 : 0) != 0;
                }
                if (b is double)
                {
                    return ((LongMatrix)a == (double)b ? 1 : 0) != 0;
                }

                if (b is LongMatrix)
                {
                    return ((LongMatrix)a == (LongMatrix)b ? 1 : 0) != 0;
                }
                
                if (b is DoubleMatrix)
                {
                    return ((LongMatrix)a == (DoubleMatrix)b ? 1 : 0) != 0;
                }

            }
            #endregion

            #region doubleMatrix
            if (a is DoubleMatrix)
            {

                if (b is long)
                {
                    return ((DoubleMatrix)a == (long)b ? 1 : 0) != 0;
                }
                if (b is double)
                {
                    return ((DoubleMatrix)a == (double)b ? 1 : 0) != 0;
                }

                if (b is LongMatrix)
                {
                    return ((DoubleMatrix)a == (LongMatrix)b ? 1 : 0) != 0;
                }
                if (b is DoubleMatrix)
                {
                    return ((DoubleMatrix)a == (DoubleMatrix)b ? 1 : 0) != 0;
                }

            }
            #endregion

            #region BoolMatrix
            if (a is BoolMatrix)
            {
                if (b is BoolMatrix)
                {
                    return ((BoolMatrix)a == (BoolMatrix)b ? 1 : 0) != 0;
                }

                if (b is bool)
                {
                    return ((BoolMatrix)a == (bool)b ? 1 : 0) != 0;
                }
            }
            #endregion

            throw new System.Exception("Exception.op_equals not handled.");
        }

        //not equals
        protected object op_notequals(object a, object b)
        {
            #region long
            // Mirrors op_equals: scalar pairs compute equality and invert it, so 1 != 1.0 is false
            // and a NaN on either side makes the result true; matrix pairs use the matrix !=
            // operators, and the same unsupported pairs throw.
            if (a is long)
            {
                if (b is long)
                {
                    return ((long)a == (long)b ? 0 : 1) != 0;
                }

                if (b is double)
                {
                    return ((long)a == (double)b ? 0 : 1) != 0;
                }

                if (b is LongMatrix)
                {
                    return ((LongMatrix)b != (long)a ? 1 : 0) != 0;
                }
                if (b is DoubleMatrix)
                {
                    return ((DoubleMatrix)b != (long)a ? 1 : 0) != 0;
                }
            }
            #endregion
            #region double
            if (a is double)
            {
                if (b is long)
                {
                    return ((double)a == (long)b ? 0 : 1) != 0;
                }
                if (b is double)
                {
                    return ((double)a == (double)b ? 0 : 1) != 0;
                }

                if (b is LongMatrix)
                {
                    return ((LongMatrix)b != (double)a ? 1 : 0) != 0;
                }
                if (b is DoubleMatrix)
                {
                    return ((DoubleMatrix)b != (double)a ? 1 : 0) != 0;
                }

            }
            #endregion
            #region string
            if (a is string && b is string)
            {
                return ((string)a != (string)b ? 1 : 0) != 0;
            }
            #endregion
            #region bool
            if (a is bool && b is bool)
            {
                return ((bool)a == (bool)b ? 0 : 1) != 0;
            }
            #endregion

            #region LongMatrix
            if (a is LongMatrix)
            {

                if (b is long)
                {
                    return ((LongMatrix)a != (long)b ? 1 : 0) != 0;
                }
                if (b is double)
                {
                    return ((LongMatrix)a != (double)b ? 1 : 0) != 0;
                }

                if (b is LongMatrix)
                {
                    return ((LongMatrix)a != (LongMatrix)b ? 1 : 0) != 0;
                }
                if (b is DoubleMatrix)
                {
                    return ((LongMatrix)a != (DoubleMatrix)b ? 1 : 0) != 0;
                }
            }
            #endregion

            #region doubleMatrix
            if (a is DoubleMatrix)
            {

                if (b is long)
                {
                    return ((DoubleMatrix)a != (long)b ? 1 : 0) != 0;
                }
                if (b is double)
                {
                    return ((DoubleMatrix)a != (double)b ? 1 : 0) != 0;
                }

                if (b is LongMatrix)
                {
                    return ((DoubleMatrix)a != (LongMatrix)b ? 1 : 0) != 0;
                }
                if (b is DoubleMatrix)
                {
                    return ((DoubleMatrix)a != (DoubleMatrix)b ? 1 : 0) != 0;
                }

            }
            #endregion

            #region BoolMatrix
            if (a is BoolMatrix)
            {
                if (b is BoolMatrix)
                {
                    return ((BoolMatrix)a != (BoolMatrix)b ? 1 : 0) != 0;
                }

                if (b is bool)
                {
                    return ((BoolMatrix)a != (bool)b ? 1 : 0) != 0;
                }
            }
            #endregion

            throw new System.Exception("Exception.op_notequals not handled.");

        }
      
        //less than
        protected object op_lessthan(object a ,object b)
        {
            #region long
            // Ordering is defined only between longs and doubles, compared by numeric value, so 1
            // < 1.5 is true; strings, bools and matrices all throw, and any comparison involving
            // NaN is false.
            if (a is long)
            {
                if (b is long)
                {
                    return ((long)a < (long)b ? 1 : 0) != 0;
                }
                if (b is double)
                {
                    return ((long)a < (double)b ? 1 : 0) != 0;
                }
            }
            #endregion
            #region double
            if (a is double)
            {
                if (b is long)
                {
                    return ((double)a < (long)b ? 1 : 0) != 0;
                }
                if (b is double)
                {
                    return ((double)a < (double)b ? 1 : 0) != 0;
                }
            }
            #endregion
            throw new System.Exception("Exception.op_lessthan not handled.");
        }
       
       //less than or equal
        protected object op_lessthanorequal(object a, object b) 
        {
                #region long
                // Same numeric-only rule as op_lessthan with <=: 2 <= 2.0 is true because the long
                // is compared by value with the double.
                if (a is long)
                {
                    if (b is long)
                    {
                        return ((long)a <= (long)b ? 1 : 0) != 0;
                    }
                    if (b is double)
                    {
                        return ((long)a <= (double)b ? 1 : 0) != 0;
                    }
                }
                #endregion
                #region double
                if (a is double)
                {
                    if (b is long)
                    {
                        return ((double)a <= (long)b ? 1 : 0) != 0;
                    }
                    if (b is double)
                    {
                        return ((double)a <= (double)b ? 1 : 0) != 0;
                    }
                }
            #endregion
            
            throw new System.Exception("Exception.op_lessthanorequal not handled.");
        }

        //more than
        protected object op_morethan(object a, object b)
        {
            #region long
            // Same numeric-only rule with >: 3 > 2.5 is true, and non-numeric operands throw.
            if (a is long)
            {
                if (b is long)
                {
                    return ((long)a > (long)b ? 1 : 0) != 0;
                }
                if (b is double)
                {
                    return ((long)a > (double)b ? 1 : 0) != 0;
                }
            }
            #endregion
            #region double
            if (a is double)
            {
                if (b is long)
                {
                    return ((double)a > (long)b ? 1 : 0) != 0;
                }
                if (b is double)
                {
                    return ((double)a > (double)b ? 1 : 0) != 0;
                }
            }
            #endregion
            throw new System.Exception("Exception.op_morethan not handled.");
        }

        //more than or equal
        protected object op_morethanorequal(object a, object b) 
        {
        
            #region long
            // Same numeric-only rule with >=: 2 >= 2.0 is true, and any string, bool or matrix
            // operand throws.
            if (a is long)
            {
                if (b is long)
                {
                    return ((long)a >= (long)b ? 1 : 0) != 0;
                }
                if (b is double)
                {
                    return ((long)a >= (double)b ? 1 : 0) != 0;
                }
            }
            #endregion
            #region double
            if (a is double)
            {
                if (b is long)
                {
                    return ((double)a >= (long)b ? 1 : 0) != 0;
                }
                if (b is double)
                {
                    return ((double)a >= (double)b ? 1 : 0) != 0;
                }
            }
            #endregion
            throw new System.Exception("Exception.op_morethanorequal not handled.");
        }

        #endregion
    }
}
