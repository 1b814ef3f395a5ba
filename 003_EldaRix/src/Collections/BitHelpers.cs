// BitHelpers.cs
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;

namespace EldaRix.Collections
{
    /// <summary>
    /// A Span class for serial numbers
    /// </summary>
    public class SerialNumberSpan
    {
        /// <summary>
        /// Always at most EndValue when set through the two-argument constructor, which orders its
        /// arguments.
        /// </summary>
        public uint StartValue { get; set; }
        public uint EndValue { get; set; }

        // For serialization
        private SerialNumberSpan()
        {
        }

        public SerialNumberSpan(uint start) { StartValue = EndValue = start; }

        /// <summary>
        /// The arguments may come in either order; the span is normalised so StartValue &lt;=
        /// EndValue, e.g. (9, 4) gives 4 - 9.
        /// </summary>
        public SerialNumberSpan(uint start, uint end) 
        { 
            StartValue = Math.Min(start, end);
            EndValue = Math.Max(start, end);
        }

        /// <summary>
        /// A span of one number prints as that number alone, e.g. "7"; a wider one prints as "4 -
        /// 9".
        /// </summary>
        public override string ToString()
        {
            if (StartValue == EndValue)
                return StartValue.ToString();
            else
                return String.Format("{0} - {1}", StartValue, EndValue);
        }

        public bool Contains(uint n)
        {
            if (n < StartValue) return false;
            if (n > EndValue) return false;
            return true;
        }

        /// <summary>
        /// True when either end of the given range falls inside this span. A given range that
        /// wholly encloses this span, e.g. 1-20 against 5-9, has neither end inside but also gives
        /// true.
        /// </summary>
        public bool HasOverlap(uint start, uint end)
        {
            if ((start >= StartValue) && (start <= EndValue))
                return true;
            if ((end >= StartValue) && (end <= EndValue))
                return true;
            if ((start <= StartValue) && (end >= EndValue))
                return true;
            return false;
        }

        public bool HasOverlap(SerialNumberSpan span)
        {
            return HasOverlap(span.StartValue, span.EndValue);
        }


    }

    /// <summary>
    /// A LinkedList class for SerialNumberSpan
    /// </summary>
    public class SerialNumberList : SerializableLinkedList<SerialNumberSpan>
    {
        /// <summary>
        /// Basic constructor - initialises empty
        /// </summary>
        public SerialNumberList() { }

        /// <summary>
        /// Add a single number
        /// </summary>
        /// <param name="n"></param>
        public void Add(uint n)
        {
            SerialNumberSpan newspan = new SerialNumberSpan(n);
            Add(newspan);
        }

        /// <summary>
        /// Add the string as an integer, subject to correct formatting
        /// </summary>
        /// <param name="nstr">The string to add as an integer</param>
        public void AddSingleValueFromString(String nstr)
        {
            // Null, empty or unparsable text is ignored silently, so a caller cannot tell that
            // nothing was added.
            if ((nstr == null) || (nstr == ""))
                return;
            try
            {
                Add(Convert.ToUInt32(nstr));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Add the span given by start and end
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public void Add(uint start, uint end)
        {
            SerialNumberSpan newspan = new SerialNumberSpan(start, end);
            Add(newspan);
        }

        /// <summary>
        /// Keeps the list sorted by StartValue. A span that overlaps or touches a neighbour (gap of
        /// 0 or 1) is merged into that node rather than added, e.g. adding 6-8 to 1-5 widens that
        /// node to 1-8.
        /// </summary>
        public void Add(SerialNumberSpan span)
        {
            if (span == null) return;
            LinkedListNode<SerialNumberSpan> node = this.First;
            LinkedListNode<SerialNumberSpan> insertbefore = null;

            while (node != null)
            {
                LinkedListNode<SerialNumberSpan> nextnode = node.Next;

                // Check for insert before
                if ((span.EndValue < (node.Value.StartValue - 1)) && (node.Value.StartValue > 0))
                {
                    insertbefore = node;
                    break;
                }

                // Check if we need to move to the next item in the list
                if ((span.StartValue > (node.Value.EndValue + 1)) && (node.Value.EndValue != 99999999))
                {
                    node = nextnode;
                    continue;
                }
                // Otherwise adjust start or end
                node.Value.StartValue = Math.Min(node.Value.StartValue, span.StartValue);
                node.Value.EndValue = Math.Max(node.Value.EndValue, span.EndValue);
                while ((node.Next != null) && ((node.Next.Value.StartValue <= node.Value.EndValue) || (node.Next.Value.StartValue - node.Value.EndValue == 1)))
                {
                    node.Value.EndValue = Math.Max(node.Value.EndValue, node.Next.Value.EndValue);
                    Remove(node.Next);
                }
                return;
            }
            // Reaching the end without an insert point means the span lies beyond every node, or
            // the list is empty.
            if (insertbefore == null)
                AddLast(span);
            else
                AddBefore(insertbefore, span);
        }

        /// <summary>
        /// Constructor which takes an expression
        /// </summary>
        /// <param name="expression"></param>
        public SerialNumberList(string expression)
        {
            uint start, end, temp;
            string str1, str2;
            Clear();
            if ((expression == null) || (expression == ""))
                return;
            var uppercase = expression.ToUpper();
            uppercase = uppercase.Replace("ALL", "0-99999999");
            uppercase = uppercase.Replace(';', ',');
            // "..." must be replaced before "..", or "1...5" would become "1-.5".
            uppercase = uppercase.Replace("...", "-");
            uppercase = uppercase.Replace("..", "-");
            LinkedList<String> items = StringUtility.Split(uppercase, new string[]{","}, false, false);
            for (LinkedListNode<String> item = items.First; item != null; item = item.Next)
            {
                StringUtility.SingleSplit(item.Value, "-", out str1, out str2);
                start = end = 0;
                try
                {
                    start = Convert.ToUInt32(str1);
                    if ((str2 != null) && (str2 != ""))
                        end = Convert.ToUInt32(str2);
                    else
                        end = start;
                    if ((start > 99999999) || ((end > 99999999)))
                        throw (new Exception());
                    // Reversed ranges such as "9-4" are accepted and stored as 4 - 9.
                    if (end < start)
                    {
                        temp = start;
                        start = end;
                        end = temp;
                    }
                    Add(new SerialNumberSpan(start, end));
                }
                catch
                {
                    // Every parse, range or add failure is turned into the one exception type, so
                    // the caller cannot tell which item failed.
                    throw new SerialNumberException();
                }
            }
        }

        /// <summary>
        /// Returns a Serial Number List given an expression
        /// </summary>
        /// <param name="expression">The expression string</param>
        /// <returns>The Serial Number List generated, or NULL if string not valid</returns>

        public static SerialNumberList FromExpression(string expression)
        {
            // Turns the parse exception into a null return, so an empty expression gives an empty
            // list but an invalid one gives null.
            try
            {
                return new SerialNumberList(expression);
            }
            catch
            {
                return null;
            }
        }


        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            for (LinkedListNode<SerialNumberSpan> node = this.First; node != null; node = node.Next)
            {
                if (result.Length > 0) result.Append(", ");
                result.Append(node.Value.ToString());
            }
            return result.ToString();
        }

        /// <summary>
        /// Returns true if any of the spans include the serial number
        /// </summary>
        /// <param name="n">The serial number</param>
        /// <returns>True iff so</returns>
        public bool Contains(uint n)
        {
            for (LinkedListNode<SerialNumberSpan> node = this.First; node != null; node = node.Next)
            {
                if (node.Value.Contains(n)) return true;
            }
            return false;
        }

        public bool HasOverlap(uint start, uint end)
        {
            for (LinkedListNode<SerialNumberSpan> node = this.First; node != null; node = node.Next)
            {
                if (node.Value.HasOverlap(start, end)) return true;
            }
            return false;
        }

        public bool HasOverlap(SerialNumberSpan span)
        {
            for (LinkedListNode<SerialNumberSpan> node = this.First; node != null; node = node.Next)
            {
                if (node.Value.HasOverlap(span.StartValue, span.EndValue))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when any span of otherlist overlaps a span of this list, judged by
        /// SerialNumberSpan.HasOverlap.
        /// </summary>
        public bool ContainsAny(SerialNumberList otherlist)
        {
            for (LinkedListNode<SerialNumberSpan> node = otherlist.First; node != null; node = node.Next)
                if (this.HasOverlap(node.Value))
                    return true;
            return false;
        }

        /// <summary>
        /// True only for a single span of exactly 0-99999999, the form that "ALL" parses to.
        /// </summary>
        public bool IsAll
        {
            get
            {
                if (Count != 1)
                    return false;
                if ((First.Value.StartValue == 0) && (First.Value.EndValue == 99999999))
                    return true;
                return false;
            }
        }

        public bool IsEmpty
        {
            get
            {
                if (Count != 0)
                    return false;
                return true;
            }
        }
    }

    /// <summary>
    /// A grid of bits
    /// </summary>
    public class BitGrid
    {
        protected int m_itemwidth;
        protected int m_gridwidth, m_gridheight;
        protected Byte[,] m_grid;

        /// <summary>
        /// Each row packs eight flags to a byte, rounded up, e.g. width 10 gives 2 bytes per row.
        /// </summary>
        public BitGrid(int width, int height)
        {
            m_itemwidth = width;
            m_gridwidth = width / 8;
            if (m_gridwidth * 8 < width)
                m_gridwidth++;
            m_gridheight = height;
            m_grid = new byte[m_gridheight, m_gridwidth];
        }

        /// <summary>
        /// Gets the byte index and bit mask for a coordinate.
        /// </summary>
        /// <param name="x">int x - is a horizontal (or vertical) coordinate</param>
        /// <param name="y">int y</param>
        /// <returns>bool  - representing whether in bounds</returns>
        protected bool getbitcoordinates(int x, int y, out int bx, out Byte mask)
        {
            mask = 0;
            bx = x / 8;
            // Only the upper bounds are checked; the width test against m_itemwidth stops the
            // padding bits of the last byte from being used.
            if ((x >= m_itemwidth) || (bx >= m_gridwidth) || (y >= m_gridheight))
                return false;
            int byteby = (x - (bx * 8));
            mask = (byte)(1 << byteby);
            return true;
        }

        /// <summary>
        /// Out-of-range coordinates read as false.
        /// </summary>
        public bool IsTrue(int x, int y)
        {
            int bx;
            Byte mask;
            if (!getbitcoordinates(x, y, out bx, out mask))
                return false;
            if ((m_grid[y, bx] & mask) != mask)
                return false;
            return true;
        }

        /// <summary>
        /// Out-of-range coordinates read as true, so IsFalse is always the opposite of IsTrue.
        /// </summary>
        public bool IsFalse(int x, int y)
        {
            int bx;
            Byte mask;
            if (!getbitcoordinates(x, y, out bx, out mask))
                return true;
            if ((m_grid[y, bx] & mask) != mask)
                return true;
            return false;
        }

        /// <summary>
        /// Returns false and changes nothing when the coordinates are out of range.
        /// </summary>
        public bool SetValue(int x, int y, bool value)
        {
            int bx;
            Byte mask;
            if (!getbitcoordinates(x, y, out bx, out mask))
                return false;
            if (value) m_grid[y, bx] |= mask;
            else m_grid[y, bx] &= (byte)~mask;
            return true;
        }
    }

    /// <summary>
    /// Thrown by SerialNumberList when a serial number expression cannot be read.
    /// </summary>
    public class SerialNumberException : Exception { }
}
