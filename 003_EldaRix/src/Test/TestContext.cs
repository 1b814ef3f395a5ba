using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EldaRix.Test
{
    public class TestContext
    {
        /// <summary>
        /// Get the test procedure that instantiated this context.
        /// </summary>
        public TestProcedure Procedure { get; protected set; }

        /// <summary>
        /// Get or set the current test procedure phase.
        /// </summary>
        public TestProcedurePhase Phase { get; set; }

        /// <summary>
        /// Get or set the group which is currently receiving / handling
        /// inserted items.
        /// </summary>
        public TestGroup InsertGroup { get; set; }

        /// <summary>
        /// Get or set the test item currently being run.
        /// </summary>
        public TestItem Item { get; set; }

        /// <summary>
        /// Get or set the configuration of test data directories.
        /// </summary>
        public TestFolders Folders { get; set; }

        /// <summary>
        /// Access the test console output object.
        /// </summary>
        public TestConsole Out { get { return this.Procedure.Out; } }

        // Maintain variables in a stack fashion, in case a circuit
        // recursively creates the same variable names in different
        // contexts.
        private LinkedList<TestVariableCollection> m_variablestack;
        /// <summary>
        /// The constructor always pushes one base context, so the stack is never empty and Last is
        /// always valid in SetValue.
        /// </summary>
        public TestContext(TestProcedure procedure)
        {
            if (procedure == null)
            {
                throw new ArgumentNullException("Must supply a procedure.");
            }

            this.Procedure = procedure;

            // Create the variable stack
            m_variablestack = new LinkedList<TestVariableCollection>();
            this.NewVariableContext(); //<--Base context
        }

        /// <summary>
        /// Create a new variable context on the variable stack.
        /// </summary>
        public void NewVariableContext()
        {
            m_variablestack.AddLast(new TestVariableCollection());
        }

        /// <summary>
        /// Close the current variable context.
        /// </summary>
        public void CloseVariableContext()
        {
            // A count below 2 means only the base context is left; removing it would leave
            // SetValue dereferencing a null Last node.
            if (m_variablestack.Count < 2)
            {
                throw new System.InvalidProgramException("Attempt to close the base variable context is illegal.");
            }
            m_variablestack.RemoveLast();
        }

        /// <summary>
        /// Set a value for the specified key, in the current variable context.
        /// </summary>
        /// <param name="key">The variable key.</param>
        /// <param name="value">The new value for the variable.</param>
        public void SetValue(String key, String value)
        {
            // Null or empty keys are ignored without error, and nothing is stored.
            if(String.IsNullOrEmpty(key)) return;
            // Writes go only to the innermost context, so an outer variable with the same name is
            // shadowed, not overwritten, and comes back once CloseVariableContext pops this level.
            m_variablestack.Last.Value.SetValue(key, value);
        }

        /// <summary>
        /// Set a value for the specified key, in the current variable context.
        /// </summary>
        /// <param name="key">The variable key.</param>
        /// <param name="value">The new value for the variable.</param>
        public void SetValue(String key, Object value)
        {
            // value must not be null, because ToString is called before the key is checked.
            this.SetValue(key, value.ToString());
        }

        /// <summary>
        /// Get a value for the specified key in the current variable context.
        /// </summary>
        /// <param name="key">The variable key.</param>
        /// <returns>The value for the requested key, or null if not found.</returns>
        public String GetValue(String key)
        {
            //Walk up the current stack to find the variable.
            for (LinkedListNode<TestVariableCollection> ptr = m_variablestack.Last; ptr != null; ptr = ptr.Previous)
            {
                // An inner context that stored an empty string wins over any outer value, because
                // only null means "not found".
                String val = ptr.Value.GetValue(key);
                if (val != null) return val;
            }
            return null;
        }

        /// <summary>
        /// Expand variables in the supplied string using the implied braces operation.
        /// </summary>
        /// <param name="input">The string to process.</param>
        /// <returns>The string, with variables replaced with their respective values.</returns>
        public String ExpandVariables(String input)
        {
            // Short out on bad input.
            if(String.IsNullOrEmpty(input)) return input;

            // First, split our string at the brace boundaries.
	        LinkedList<String> splits = StringUtility.Split(input.Trim(), new String[] { "{", "}" }, true, true);

            // Create a new string builder to stash the mangled string
	        StringBuilder mangled = new StringBuilder();

            // Walk the split string.
            Boolean instring = false;
            // Braces act as toggles, not a nesting counter. For "a{x}b" with x=5 the chunks are
            // "a","{","x","}","b" and the result is "a5b". A second "{" before a "}" is only
            // ignored, and text after a stray "}" is treated as literal.
            for (LinkedListNode<String> ptr = splits.First; ptr != null; ptr = ptr.Next)
            {
                String chunk = ptr.Value;
                switch (chunk)
                {
                    // The delimiters are never copied to the output, so a literal brace cannot
                    // appear in expanded text.
                    case "{": instring = true; continue;
                    case "}": instring = false; continue;
                    default:
                        // If we aren't in a variable brace, just append.
                        if (!instring)
                        {
                            mangled.Append(chunk);
                        }
                        else
                        {
                            String vname = null;
                            // Names are trimmed, so "{ x }" looks up the same variable as "{x}".
                            if (chunk != null) vname = chunk.Trim();

                            // Replace the variable with its value.
                            String vval = string.Empty;
                            if (!string.IsNullOrEmpty(vname))
                            {
                                vval = this.GetValue(vname);
                                // Unknown or empty variable names expand to nothing rather than
                                // leaving the braced reference in place.
                                if (vval == null) vval = string.Empty;
                            }
                            mangled.Append(vval);
                        }
                        break;
                }
            }

	        // The input was trimmed before splitting, so leading and trailing whitespace outside
	        // braces is lost.
	        return mangled.ToString();
        }
    }
}
