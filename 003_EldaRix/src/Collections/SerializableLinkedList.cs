using System.Collections.Generic;

namespace EldaRix.Collections
{
    /// <summary>
    /// Provides a serializable version of a linked list that can be used with some extensions
    /// as an array with the Add/Insert methods.
    /// 
    /// The Add method appends a value to the end of the list, and the Insert method inserts
    /// at the index specified, shifting remaining items subsequently right in index position.
    /// 
    /// The addition of the generic IList interface completes an array-equivalent, with
    /// the RemoveAt method for array indexed based removal of elements.
    /// </summary>
    public class SerializableLinkedList<T> : LinkedList<T>, IList<T>
    {
        /// <summary>
        /// Returns a particular element given the count value of 
        /// that element, when the first is 0.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public T this[int i]
        {
            // Walks from the head, so each indexed access costs O(n). An out-of-range index
            // returns default(T) instead of throwing, and the setter ignores it.
            get
            {
                int index = 0;
                LinkedListNode<T> en;
                for (en = First; en != null; en = en.Next)
                {
                    if (index == i) return en.Value;
                    index++;
                }
                return default(T); // return nil if not found
            }
            set
            {
                int index = 0;
                LinkedListNode<T> en;
                for (en = First; en != null; en = en.Next)
                {
                    if (index == i) { en.Value = value; return; }
                    index++;
                }
            }
        }


        /// <summary>
        /// Append a value to the end of the list
        /// </summary>
        /// <param name="item"></param>

        public virtual void Add(T item)
        {
            base.AddLast(item);
        }

        /// <summary>
        /// Default constructor, create an empty list
        /// </summary>
        public SerializableLinkedList() : base() { }

        /// <summary>
        /// Constructor, creates a linked list from an enumerable
        /// collection.
        /// </summary>
        /// <param name="initiallist"></param>
        public SerializableLinkedList(IEnumerable<T> initiallist) : base(initiallist) { }

        /// <summary>
        /// Find an item at a given position in the list.
        /// -1 if not found.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int IndexOf(T item)
        {
            int index = 0;
            for (var t = First; t != null; t = t.Next)
            {
                // comparison by equals method gives a generic comparison
                // that works for native types and custom types.
                if (EqualityComparer<T>.Default.Equals(t.Value, item)) return index;
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Insert a value at the specified index into the list, shifting
        /// all subsequent values right by one position.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        public virtual void Insert(int index, T item)
        {
            // index == Count is allowed and appends the item.
            if (index < 0 || index > Count)
                throw new System.ArgumentOutOfRangeException();

            if (Count == 0)
            {
                AddLast(item);
                return;
            }

            int i = 0;
            // make sure that First is valid
            for (var t = First; t != null;)
            {
                // Next is saved before the node is inserted, so the insert cannot change which
                // node the loop visits next.
                var next = t.Next; // link this ahead of the insertion to avoid overloop
                if (i == index)
                {
                    // AddBefore places the item at position index and shifts the old item and all
                    // after it one place right.
                    AddBefore(t, item);
                    return;
                }
                t = next;
                i++;
            }
            // index is one past the end, so append
            AddLast(item);
        }

        /// <summary>
        /// Remove an item by its index number in the list.
        /// </summary>
        /// <param name="index"></param>
        public virtual void RemoveAt(int index)
        {
            if (index<0 || index>= Count)
                throw new System.ArgumentOutOfRangeException();

            // A single-item list is cleared directly, because only index 0 can be valid here.
            if (Count == 1) { Clear(); return; }

            int i = 0;
            // make sure that First is valid
            for (var t = First; t != null; )
            {
                var next = t.Next; // link this ahead of the insertion to avoid overloop
                if (i == index)
                {
                    Remove(t);
                    return;
                }
                t = next;
                i++;
            }
        }

        /// <summary>
        /// Produce a list from an pre-defined array.
        /// </summary>
        /// <param name="items"></param>
        public virtual void FromArray(T[] items)
        {
            // Clearing happens before the null check, so a null or empty array leaves the list
            // empty.
            Clear();  // clear any previous list
            if (items == null) return;
            if (items.Length == 0) return;
            for (int i = 0; i < items.Length; i++)
            {
                AddLast(items[i]);
            }
            return;
        }

    }
}
