/*
 * Holds a keyed list of source symbols that derived readers fill, and combines symbol data from
 * another such file into it. The constructor calls Reset, which replaces Symbols with a new empty
 * list, so the list exists before any reader uses it. Merge fills gaps in this file's symbols from
 * same-labelled symbols of another file and rebases their addresses. ClearUndefined then removes
 * entries whose IsDefined returns false.
 */
using System;
using System.Collections.Generic;

using EldaRix.Collections;

namespace EldaRix.DeviceDescription.Source
{
    public class SymbolSourceFile : RENTEVANObject
    {
        /*** Members ***/

        public KeyedList<SourceCodeSymbol> Symbols;

        /*** Constructors ***/

        public SymbolSourceFile()
        {
            Reset();
        }

        /*** Methods ***/

        public override void Reset()
        {
            base.Reset();

            Symbols = new KeyedList<SourceCodeSymbol>();
        }

        public void DumpSymbolsToDebugger()
        {
            for (LinkedListNode<SourceCodeSymbol> node = Symbols.First; node != null; node = node.Next)
            {
            }
        }

        /// <summary>
        /// Only labels already in this file are visited, so symbols present only in other are not
        /// added. Fields already set here are kept, and each unset field takes other's value. The
        /// method returns false only when other is null.
        /// </summary>
        public bool Merge(SymbolSourceFile other, uint baseaddress)
        {
            if (other == null)
                return false;
            for (LinkedListNode<SourceCodeSymbol> node = Symbols.First; node != null; node = node.Next)
            {
                SourceCodeSymbol current = other.Symbols.Get(node.Value.Label);
                if (current != null)
                {
                    if (node.Value.Type == SourceCodeSymbolType.Unknown && current.Type != SourceCodeSymbolType.Unknown)
                        node.Value.Type = current.Type;
                    if (!node.Value.Address.HasValue && current.Address.HasValue)
                        node.Value.Address = current.Address;
                    if ((!node.Value.Bit.HasValue) && current.Bit.HasValue)
                        node.Value.Bit = current.Bit;
                    if(node.Value.Parent == null && current.Parent!=null)
                        node.Value.Parent = current.Parent;
                    if((!node.Value.Length.HasValue) && current.Length.HasValue)
                        node.Value.Length = current.Length;
                    if ((!node.Value.Class.HasValue) && current.Class.HasValue)
                        node.Value.Class = current.Class;
                    if((!node.Value.Segment.HasValue) && current.Segment.HasValue)
                        node.Value.Segment = current.Segment;
                    if((!node.Value.SerialSegment.HasValue) && current.SerialSegment.HasValue)
                        node.Value.SerialSegment = current.SerialSegment;
                }

                /* Normalise */

                if (node.Value.Address.HasValue && current !=null)
                {
                    // Rebasing applies only to symbols matched in other whose address is at or
                    // above baseaddress. For example, 0x1020 with base 0x1000 becomes 0x20, while
                    // lower addresses are left as they are.
                    if (node.Value.Address >= baseaddress && node.Value.Address.HasValue)
                        node.Value.Address = node.Value.Address - baseaddress;
                }

            }
            return true;
        }


        public void ClearUndefined()
        {
            LinkedListNode<SourceCodeSymbol> cur = Symbols.First;

            while (cur != null)
            {
                SourceCodeSymbol value = cur.Value;
                // The next node is taken before Remove, so the walk continues after the current
                // node is unlinked.
                cur = cur.Next;

                if (!value.IsDefined())
                    Symbols.Remove(value);
            }
        }
    }
}
