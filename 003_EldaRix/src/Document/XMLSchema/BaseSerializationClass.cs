/*
 * Converts between space-separated strings and typed arrays: the list methods split or join on
 * single spaces and pass each element to the single-value conversion methods.
 */
namespace EldaRix.Document.XMLSchema
{
    using System;
    using System.Text;
    using System.Xml.Serialization;

    public abstract class BaseSerializationClass
    {
        protected T FromXmlString<T>(string input)
        {
            return default(T);
        }

        protected T[] FromXmlStringList<T>(string spacedelimitedstring)
        {
            int i = 0;
            // Splits on each single space, so "1  2" gives three elements, one empty; an empty
            // input gives one empty element.
            string[] strings = spacedelimitedstring.Split(new char[] { ' ' });
            T[] list = new T[strings.Length];
            foreach (string item in strings)
            {
                list[i] = FromXmlString<T>(strings[i]);
                i++;
            }
            return list;
        }

        protected string ToXmlString<T>(T item)
        {
            return null;
        }

        protected string ToXmlStringList<T>(T[] items)
        {
            StringBuilder stringbuilder = new StringBuilder();
            foreach (T thisItem in items)
            {
                stringbuilder.Append(this.ToXmlString(thisItem));
                // Each item, including the last, is followed by a space, so two items give "a b ".
                stringbuilder.Append(' ');
            }
            return stringbuilder.ToString();
        }
    }
}
