namespace EldaRix.Collections
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Provides customized SerializableLinkedLists that are already sorted by the type of objects that are
	/// contained in the list.
	/// This is now a correct version for this purpose, because it derives from
	/// SerializableLinkedList.
	/// However, it still provides no special accessors, but does overload procedures
	/// that insert items, placing each new item at its position in the sort order.
	/// Items that compare equal to an existing item are inserted before it, unless duplicates are refused.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class SortedLinkedList<T> : SerializableLinkedList<T>
		where T : IComparable<T>
	{
		/// <summary>
		/// Keeps track of whether we are sorting in ascending order or not.
		/// </summary>
		protected bool m_sortascending;

		/// <summary>
		/// Publicly manipulable, get /set.
		/// </summary>
		public bool Ascending
		{
			get { return m_sortascending; }
			set { m_sortascending = value; }
		}
		

		/// <summary>
		/// Construct a sorted list using the sort direction selected.
		/// </summary>
		/// <param name="ascending">True if the sorting is ascending - lowest rank first; false if it sorts with largest rank first.</param>
		public SortedLinkedList(bool ascending) { Ascending = ascending; }


		/// <summary>
		/// Add a new node - and keep it sorted.
		/// </summary>
		/// <param name="i">The value to insert.</param>
		/// <param name="noduplicates">True to refuse an item that compares equal to one already in the list.</param>
		protected virtual bool additem(T i, bool noduplicates)
		{
			for (LinkedListNode<T> n = First; n != null; n = n.Next)
			{
				// The sign test below is flipped for descending lists; the equality test ignores
				// direction.
				int c = i.CompareTo(n.Value);
				if (c == 0)
				{
					if (noduplicates) return false;
					// An equal item goes in front of the first equal one, so among equals the
					// newest comes first.
					AddBefore(n, i);
					return true;
				}
				// Ascending stops at the first larger item; descending stops at the first smaller
				// one. Without the parentheses, && still binds tighter than ||.
				if (c < 0 && Ascending || c > 0 && !Ascending)
				{
					AddBefore(n, i);
					return true;
				}
			}
			// Reached on an empty list or when no item sorts after the new one.
			AddLast(i);
			return true;
		}

		/// <summary>
		/// Add the new item - override the normal 'add' and implement it as a call to 'add' with a comparison instead.
		/// </summary>
		/// <param name="item"></param>
		public override void Add(T item)
		{
			additem(item, false);
		}
		public bool Add(T item, bool noduplicates)
		{
			return additem(item, noduplicates);
		}
	}
}
