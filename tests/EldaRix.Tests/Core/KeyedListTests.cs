/*
 * Checks key handling in KeyedList, where lookups ignore case, and adding through ICollection. It
 * also checks SortedLinkedList ordering and the refusal of duplicate keys at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EldaRix.Collections;
using Xunit;

namespace EldaRix.Tests.Core
{
    public class KeyedListTests
    {
        /// <summary>
        /// Builds a keyed object whose Key is the given text.
        /// </summary>
        static StringKeyedObject item(string key)
        {
            StringKeyedObject o = new StringKeyedObject();
            o.Key = key;
            return o;
        }

        [Fact]
        public void RenameKeyMovesTheItemToTheNewKeyInPlace()
        {
            KeyedList<StringKeyedObject> list = new KeyedList<StringKeyedObject>();
            StringKeyedObject rpm = item("Rpm");
            list.AddLast(rpm);
            list.AddLast(item("Tps"));
            list.AddLast(item("Ect"));

            // "RPM" finds the item stored as "Rpm". The renamed item keeps its place at the head
            // of the list, and the count stays at 3.
            Assert.True(list.RenameKey("RPM", "EngineSpeed"));
            Assert.False(list.ContainsKey("rpm"));
            Assert.Same(rpm, list["enginespeed"]);
            Assert.Same(rpm, list.First.Value);
            Assert.Equal(3, list.Count);

            // Renaming a key that is not in the list returns false.
            Assert.False(list.RenameKey("Map", "Boost"));
            // The freed key can be used again.
            Assert.NotNull(list.AddLast(item("rpm"), true));
            // With true, AddLast gives null for a duplicate, and "TPS" clashes with "Tps" because
            // case is ignored.
            Assert.Null(list.AddLast(item("TPS"), true));
        }

        [Fact]
        public void AnItemAddedThroughTheCollectionInterfaceIsFoundByItsKey()
        {
            KeyedList<StringKeyedObject> list = new KeyedList<StringKeyedObject>();
            StringKeyedObject rpm = item("Rpm");
            ((ICollection<StringKeyedObject>)list).Add(rpm);

            // The key is indexed even when the item goes in through ICollection.Add rather than
            // AddLast.
            Assert.Same(rpm, list["RPM"]);
        }

        [Fact]
        public void ASortedListSortsItemsAddedThroughItsCollectionInterface()
        {
            SortedLinkedList<int> list = new SortedLinkedList<int>(true);
            ICollection<int> collection = list;
            collection.Add(3);
            collection.Add(1);
            list.Add(2);

            // Items added through either Add land in sorted order, 1, 2, 3, although they arrived
            // as 3, 1, 2.
            Assert.Equal(new[] { 1, 2, 3 }, list.ToArray());
        }

        [Fact]
        public void AKeyedListBuiltFromItemsWithEqualKeysIsRefused()
        {
            Assert.Throws<ArgumentException>(() => new KeyedList<string, string>(s => s, new[] { "a", "a" }));
        }
    }
}
