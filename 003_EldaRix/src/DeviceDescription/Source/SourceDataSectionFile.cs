/*
 * Parses a plain-text data-section listing into SourceCodeSymbol entries held in the inherited
 * Symbols collection. Read clears any earlier symbols, then reads the file line by line and drops
 * everything from the first ';' onward. It splits the rest on spaces and tabs and keeps only lines
 * with exactly three non-empty tokens whose second token is DSB, DSW or BIT. Every symbol gets the
 * caller's data class, segment and serial segment. Byte and word entries take their length from
 * the third token, while bit entries read it as parent.bit.
 */
using System;
using System.Linq;

using System.IO;

using EldaRix.IO;

namespace EldaRix.DeviceDescription.Source
    {
    public class SourceDataSectionFile : SymbolSourceFile
        {
        public SourceDataSectionFile() : base() { Reset(); }

        /// <summary>
        /// Only runs the base reset, since this class keeps no state of its own beyond what the
        /// base holds.
        /// </summary>
        override public void Reset()
            {
            base.Reset();
            }

        /// <summary>
        /// Returns false only when the file is missing or cannot be opened; a readable file yields
        /// true even if it produced zero symbols.
        /// </summary>
        public bool Read(string filename, DataClass cls, ushort seg, ushort serialseg)
            {
            // Cleared before the existence check, so a failed read leaves Symbols empty rather
            // than holding a previous file's entries.
            Symbols.Clear();

            if (!File.Exists(filename))
                return false;
            FileStream sr;
            try
                {
                sr = File.OpenRead(filename);
                }
            catch (Exception e)
                {
                e.GetType();
                return false;
                }

            StreamReader reader = new StreamReader(sr);
            try
                {
            string line;
            string[] tokens, args;
            int i, j;
            SourceCodeSymbol sym;
            while ((line = reader.ReadLine()) != null)
                {
                line = line.Trim();
                // Only the first ';' splits the line; for example "FLAGS DSB 2 ; count" gives
                // instruction "FLAGS DSB 2" and comment "count".
                i = line.IndexOf(';');
                string instructionpart = null;
                string commentpart = null;
                if (i < 0)                                      // no comment
                    instructionpart = line;
                else if (i == 0)                                // line is a completing comment
                    commentpart = line;
                else
                    {
                    instructionpart = line.Substring(0, i);     // up until comment
                    if (i < line.Length-1)                      // if there's something after the comment char
                        commentpart = line.Substring(i+1, line.Length-i-1);
                    }
                if (instructionpart != null)
                    instructionpart = instructionpart.Trim();
                if (commentpart != null)
                    commentpart = commentpart.Trim();
                if (instructionpart != null && instructionpart != "")
                    {
                    // Runs of separators produce empty tokens, which the loop below drops while
                    // packing the rest into args with i as the count; "A  DSW\t4" splits into four
                    // tokens but packs to three args.
                    tokens = instructionpart.Split(' ', '\t');
                    if (tokens.Length > 0)
                        {
                        args = new string[tokens.Length];
                        i = 0;
                        for (j = 0; j < tokens.Length; j++)
                            {
                            tokens[j] = tokens[j].Trim();
                            if (tokens[j] != null && tokens[j] != "")
                                args[i++] = tokens[j];
                            }
                        // args is sized to the raw token count, so packing can never overrun it; a
                        // line with more or fewer than three real tokens is skipped.
                        if (i == 3)     // is 3 token instruction
                            {
                            // Only the mnemonic is case-folded; the label and operand keep their
                            // case.
                            args[1] = args[1].ToUpper();
                            if (args[1] == "DSB" || args[1] == "DSW" ||
                                args[1] == "BIT")
                                {
                                sym = new SourceCodeSymbol();
                                sym.Label = args[0];
                                sym.Class = cls;
                                sym.Segment = seg;
                                sym.SerialSegment = serialseg;
                                if (args[1] == "DSB")
                                    sym.Type = SourceCodeSymbolType.Byte;
                                else if (args[1] == "DSW")
                                    sym.Type = SourceCodeSymbolType.Word;
                                else
                                    sym.Type = SourceCodeSymbolType.Bit;
                                if (sym.Type != SourceCodeSymbolType.Bit)
                                    {
                                    try
                                        {
                                        // An 'h' anywhere marks the operand as hex, but Trim
                                        // strips only leading and trailing h's, so "10h" becomes
                                        // "10" and gives length 16.
                                        if (args[2].Contains<char>('h') || args[2].Contains<char>('H'))
                                            {
                                            args[2] = args[2].Trim('h', 'H');
                                            sym.Length = Convert.ToUInt32(args[2], 16);
                                            }
                                        else
                                            sym.Length = Convert.ToUInt32(args[2]);
                                        }
                                    catch (FormatException e)
                                        {
                                        e.ToString();
                                        }
                                    }
                                else
                                    {
                                    // Bit symbols always have length 1 and need an operand of the
                                    // form parent.bit, e.g. "STATUS.3" gives Parent "STATUS" and
                                    // Bit 3. No dot, more than one dot, or a bit number that is
                                    // not a byte discards the symbol.
                                    sym.Length = 1;
                                    tokens = args[2].Split('.');
                                    if (tokens.Length == 2)
                                        {
                                        byte bit;
                                        if (byte.TryParse(tokens[1].Trim(), out bit))
                                            {
                                            sym.Bit = bit;
                                            sym.Parent = tokens[0].Trim();
                                            }
                                        else
                                            sym = null;
                                        }
                                    else
                                        sym = null;
                                    }
                                // Stored keyed by the label, in file order.
                                if (sym != null)
                                    Symbols.AddLast(sym.Label, sym, true);
                                }

                            }
                        }
                    }
                }
                }
            finally
                {
                // Closing the reader in finally releases the underlying file stream even if
                // parsing throws.
                reader.Close();
                }
            return true;
            }
        }
    }
