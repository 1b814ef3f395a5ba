namespace EldaRix.Collections
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Implements a type-safe principle directory that will sort using the items' own comparison.
	/// This class is a naturally typed version of the parent classes, that can only contain objects with types
	/// that implement stringkeyedobject, so keys are available for that item, and item class needs to
	/// be constructible.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class SortedKeyedList<T> : KeyedList<T>
		where T : IComparable<T>, IStringKeyedObject, new()
	{
		/// <summary>
		/// Insert the item at its sorted position.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="item"></param>
		/// <param name="failifexists"></param>
		/// <returns></returns>
		protected LinkedListNode<T> additem(string key, T item, bool failifexists)
		{
			// Null or empty keys are refused before the list is walked.
			if (key == null || key == "") return null;
			LinkedListNode<T> n, tmpnode, tmpnode2;
			string ikey = key.ToUpper();
			if (failifexists && Map.ContainsKey(ikey)) return null;
			tmpnode = null;
			for (n = First; n != null; n = n.Next)
			{
				// Only strictly smaller stops the walk, so an equal item goes after existing
				// equals.
				if (item.CompareTo(n.Value) < 0)
				{
					tmpnode = n;
					break;
				}
			}
			if (tmpnode == null)
			{
				// These calls go through the base overloads that key by the item's own Key and
				// refuse duplicates, so a clash on that key returns null here.
				tmpnode2 = AddLast(item);
			}
			else
			{
				tmpnode2 = AddBefore(tmpnode, item);
			}
			// The item is also mapped under the supplied key, so it can end up under two keys if
			// that key differs from its own.
			Map[ikey] = tmpnode2;
			return tmpnode2;
		}
		public bool Add(string key, T item)
		{
			// Duplicates are not refused here, so an existing key is repointed to the new node.
			if (additem(key, item, false) == null)
				return false;
			return true;
		}


		/// <summary>
		/// Positional adds ignore the position and insert at the sorted position instead.
		/// </summary>
		/// <param name="pos"></param>
		/// <param name="newitem"></param>
		/// <returns></returns>
		public LinkedListNode<T> AddAfter(LinkedListNode<T> pos, string key, T newitem, bool failifexists) { return additem(key, newitem, failifexists); }
		public LinkedListNode<T> AddBefore(LinkedListNode<T> pos, string key, T newitem, bool failifexists) { return additem(key, newitem, failifexists); }
		public LinkedListNode<T> AddFirst(string key, T newitem, bool failifexists) { return additem(key, newitem, failifexists); }
		public LinkedListNode<T> AddLast(string key, T newitem, bool failifexists) { return additem(key, newitem, failifexists); }
	}
}
