/***************************************************
 * 
 *   Represents a Source-Map file and converts the map file into a Source File class
 * 
 *      Read .MAP File
 * 
 */

using System;
using System.IO;

namespace EldaRix.DeviceDescription.Source
{
    /// <summary>
    /// Reads the symbol table of a .MAP text file into Symbols, one SourceCodeSymbol per accepted
    /// table entry.
    /// </summary>
    public class SourceOutputMapFile : SymbolSourceFile
    {
        /*** Constructors ***/

        public SourceOutputMapFile()
        {
            Reset();
        }

        /** Methods ***/

        public override void Reset()
        {
            base.Reset();
        }

        /// <summary>
        /// Symbols is cleared before anything else, so a missing or unopenable file returns false
        /// with an empty list. True is returned once the file has been scanned, even if no symbol
        /// was accepted.
        /// </summary>
        public bool Read(string filename)
        {
            Symbols.Clear();

            if (!System.IO.File.Exists(filename))
            {
                return false;
            }

            FileStream fs;
               
            try
            {
                fs = System.IO.File.OpenRead(filename);
            }
            catch (Exception)
            {
                return false;
            }

            string line;
            string[] words;
            string[] terms = new string[10]; //Have decided we are parsing 5 terms on each line so there can be two per line
            bool intable;
            int w;
            int t;

            StreamReader sr = new StreamReader(fs);

            intable = false;

            // Lines are ignored until one starts with "Symbol table". Parsing stops at a line
            // starting with "Interrupt table", and a later "Symbol table" line starts it again.
            while ((line = sr.ReadLine()) != null)
            {
                if (!intable)
                {
                    // The header line is consumed by the continue, so it is never parsed as a
                    // symbol row.
                    if (line.Length >= 12)
                        if (line.Substring(0, 12) == "Symbol table")
                            intable = true;
                    continue;
                }

                if (line.Length >= 15)
                    if (line.Substring(0, 15) == "Interrupt table")
                        intable = false;


                if (intable)
                {
                    // Splitting on single spaces and tabs gives empty entries for runs of
                    // whitespace. Those are dropped below, so only non-empty tokens are counted.
                    words = line.Split(' ', '\t');

                    if (words != null)
                    {
                        t = 0;

                        // At most ten tokens are collected from a line, and any further tokens are
                        // ignored.
                        for (w = 0; (w < words.Length) && (t<10) ; w++)
                        {
                            words[w].Trim();

                            if (words[w] != null)
                                if (words[w] != "")
                                    terms[t++] = words[w];
                        }
                        // A row is used only with exactly five or ten tokens, read as one or two
                        // groups of label, number, address, type and scope. For example, "FOO. 3
                        // 002Ah BYT GLB" yields one symbol, and a row with seven tokens yields
                        // none.
                        if (t == 5 || t == 10)
                        {
                            readsymbol(terms[0], terms[1], terms[2], terms[3], terms[4]);
                            if (t == 10)
                            {
                                readsymbol(terms[5], terms[6], terms[7], terms[8], terms[9]);
                            }
                        }
                    }
                }


            }
           
            fs.Close();

            return true;
        }

        /// <summary>
        /// Entries whose scope is not EXT or GLB, or whose type is not BYT, WOR or BIT, are skipped
        /// without error.
        /// </summary>
        protected void readsymbol(string label, string number, string address, string type, string scope)
        {


            //Skip unwanted lines

            if ((scope != "EXT") && (scope != "GLB"))
                return;

            if ((type != "BYT") && (type != "WOR") && (type != "BIT"))
                return;

            SourceCodeSymbol sym = new SourceCodeSymbol();
            // Trailing dots are removed from the label, so "FOO.." is stored as "FOO".
            sym.Label = label.TrimEnd('.');

            if (type == "BYT")
                sym.Type = SourceCodeSymbolType.Byte;
            else if (type == "WOR")
                sym.Type = SourceCodeSymbolType.Word;
            else
                sym.Type = SourceCodeSymbolType.Bit;

            string[] terms = address.Split('.');
            if (terms == null)
                return;
            if (terms.Length == 0)
                return;

            // The address is hexadecimal with an optional h or H suffix, and any bit number
            // follows a dot. For example, "002Ah.3" gives address 42 and bit 3.
            terms[0] = terms[0].Trim('h', 'H');

            sym.Address = Convert.ToUInt32(terms[0].Trim(), 16);
            // Only bit symbols get Length 1 and a bit number. Byte and word symbols leave both
            // unset.
            if (sym.Type == SourceCodeSymbolType.Bit)
            {
                sym.Length = 1;
                sym.Bit = Convert.ToByte(terms[1].Trim());
            }

            // Symbols are appended in file order, keyed by their trimmed label.
            Symbols.AddLast(sym.Label, sym, true);
        }
    }
}
