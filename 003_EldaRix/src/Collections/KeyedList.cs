namespace EldaRix.Collections
{
	using System;
	using System.Collections.Generic;

	// -------------- KeyedList base class ----------------------

	/// <summary>
	/// Derived from SerializableLinkedList.
	/// A LinkedList (aka List in our parlance) which overlays a dictionary of nodes, keyed by a string.
	/// Created 31/3/2015.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class KeyedList<T> : SerializableLinkedList<T> where T : IStringKeyedObject, new()
	{
		/// <summary>
		/// A map of the items in this dictionary.
		/// Keyed by String and returns a list of LinkedListNode pointers.
		/// </summary>
		protected Dictionary<string, LinkedListNode<T>> Map = new Dictionary<string, LinkedListNode<T>>();

		/// <summary>
		/// Implement an indexer on our underling dictionary.
		/// I.e. given a string key, return a specific inventory item we have.
		/// </summary>
		/// <param name="key">The key to query the list with.</param>
		/// <returns>
		/// An item of type T with the given key.
		/// The key must be present in the list.
		/// </returns>
		#region Accessors - By String Key
		public T this[string key]
		{
			// Keys are stored upper-cased, so lookup is case-insensitive; an absent key throws
			// KeyNotFoundException and a null key throws on ToUpper.
			get { return Map[key.ToUpper()].Value; }
			// The setter replaces the value held by the existing node only; the map key stays as
			// it was even if the new item carries a different Key.
			set { Map[key.ToUpper()].Value = value; }
		}

		#endregion

		/// <summary>
		/// Deterministic routine of whether this list contains the given key.
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool ContainsKey(string key)
		{
			// Null and empty keys are never stored by the string-keyed adds, so they are reported
			// absent rather than passed to ToUpper.
			if (key == null || key == "") return false;
			return Map.ContainsKey(key.ToUpper());
		}

		/// <summary>
		/// Attempt to make a unique key - one with no duplication - by checking if the given key is unique
		/// and if not, adding a suffix to it.
		/// </summary>
		/// <param name="inkey">The proposed key.</param>
		/// <returns>A unique string version of the key if possible; null if key is bad or cannot be made unique.</returns>
		public string MakeUniqueKey(string inkey)
		{
			if (inkey == null || inkey == "") return null;
			// NormalizeKey may rewrite the key in place; a false return rejects the key outright.
			if (!StringUtility.NormalizeKey(ref inkey)) return null;
			if (this.ContainsKey(inkey))
			{
				// Suffixes start at 2, so a clash on "ITEM" tries "ITEM_2", then "ITEM_3", and so
				// on.
				int count = 2;
				while (count < 100000)
				{
					// The post-increment means count is already one past the suffix tried when the
					// loop breaks.
					string tstkey = string.Format("{0}_{1}", inkey, count++);
					if (!this.ContainsKey(tstkey))
					{
						inkey = tstkey;
						break;
					}
				}
				// Reaching here with count at 100000 means every suffix from 2 to 99999 was taken.
				if (count == 100000)
					throw new Exception("KeyedList.MakeUniqueKey() - 100000 iterations has still produced duplicate keys? Should never happen.");
			}
			return inkey;
		}

		/// <summary>
		/// Overlay and associated functions.
		/// <br/>This class maintains the key mapping, which takes LinkedListNode of type T, and maps to it by item.key.
		/// <br/>We have already implemented an indexer above to pull out a node by key, so we use that, and
		/// then use the linkedlist function directly to support the underlying LinkedList functionality.
		/// If we also have added functionality that we need to maintain the menu, then we modify the LinkedList functions
		/// to do our extra work too.
		/// </summary>
		/// <param name="pos"></param>
		/// <param name="newitem"></param>
		/// <returns></returns>
		#region Adding Items with a specified key

		/// <summary>
		/// Add the new item directly after the specified position.
		/// </summary>
		/// <param name="pos">The position to add to.</param>
		/// <param name="key">The key of the item to add.</param>
		/// <param name="newitem">The new item to add.</param>
		/// <param name="failifexists">True to not perform the add if the key exists.</param>
		/// <returns>The LinkedListNode containing the item; null if key is in use by another item and override not enabled.</returns>
		public LinkedListNode<T> AddAfter(LinkedListNode<T> pos, string key, T newitem, bool failifexists)
		{
			if (key == null || key == "") return null;
			string ikey = key.ToUpper();
			// Without failifexists an existing key is repointed to the new node, and the old node
			// stays in the list with no map entry.
			if (failifexists && Map.ContainsKey(ikey)) return null;
			// The base insert happens before the map write, so if the base call throws (for
			// example on a foreign pos) the map is left untouched.
			LinkedListNode<T> result = base.AddAfter(pos, newitem);
			Map[ikey] = result;
			return result;
		}
		public LinkedListNode<T> AddAfter(LinkedListNode<T> pos, T newitem, bool failifexists)
		{
			// The item supplies its own key, so a null item throws here before any insert.
			return AddAfter(pos, newitem.Key, newitem, failifexists);
		}
		public LinkedListNode<T> AddAfter(LinkedListNode<T> pos, T newitem)
		{
			// The two-argument form always refuses duplicate keys.
			return AddAfter(pos, newitem.Key, newitem, true);
		}


		/// <summary>
		/// See AddAfter, which is now obsolete.
		/// Add the new item directly before the specified position.
		/// </summary>
		/// <param name="pos"></param>
		/// <param name="key">The key of the item to add.</param>
		/// <param name="newitem">The new item to add.</param>
		/// <param name="failifexists">True to not perform the add if the key exists.</param>
		/// <returns>The LinkedListNode containing the item; null if key is in use by another item and override not enabled.</returns>
		public LinkedListNode<T> AddBefore(LinkedListNode<T> pos, string key, T newitem, bool failifexists)
		{
			if (key == null || key == "") return null;
			string ikey = key.ToUpper();
			// Same rule as AddAfter: with failifexists false an existing key is repointed and the
			// old node is orphaned from the map.
			if (failifexists && Map.ContainsKey(ikey)) return null;
			LinkedListNode<T> result = base.AddBefore(pos, newitem);
			Map[ikey] = result;
			return result;
		}
		public LinkedListNode<T> AddBefore(LinkedListNode<T> pos, T newitem, bool failifexists)
		{
			return AddBefore(pos, newitem.Key, newitem, failifexists);
		}
		public LinkedListNode<T> AddBefore(LinkedListNode<T> pos, T newitem)
		{
			return AddBefore(pos, newitem.Key, newitem, true);
		}


		/// <summary>
		/// See AddAfter, which is now obsolete.
		/// Add the new item directly before the start of the list.
		/// </summary>
		/// <param name="key">The key of the item to add.</param>
		/// <param name="newitem">The new item to add.</param>
		/// <param name="failifexists">True to not perform the add if the key exists.</param>
		/// <returns>The LinkedListNode containing the item; null if key is in use by another item and override not enabled.</returns>
		public LinkedListNode<T> AddFirst(string key, T newitem, bool failifexists)
		{
			if (key == null || key == "") return null;
			string ikey = key.ToUpper();
			// Same duplicate rule as AddAfter.
			if (failifexists && Map.ContainsKey(ikey)) return null;
			LinkedListNode<T> result = base.AddFirst(newitem);
			Map[ikey] = result;
			return result;
		}
		public LinkedListNode<T> AddFirst(T newitem, bool failifexists)
		{
			return AddFirst(newitem.Key, newitem, failifexists);
		}
		public LinkedListNode<T> AddFirst(T newitem)
		{
			return AddFirst(newitem.Key, newitem, true);
		}


		/// <summary>
		/// See AddAfter, which is now obsolete.
		/// Add the new item directly after the end of the list.
		/// </summary>
		/// <param name="key">The key of the item to add.</param>
		/// <param name="newitem">The new item to add.</param>
		/// <param name="failifexists">True to not perform the add if the key exists.</param>
		/// <returns>The LinkedListNode containing the item; null if key is in use by another item and override not enabled.</returns>
		public LinkedListNode<T> AddLast(string key, T newitem, bool failifexists)
		{
			if (key == null || key == "") return null;
			string ikey = key.ToUpper();
			// Same duplicate rule as AddAfter.
			if (failifexists && Map.ContainsKey(ikey)) return null;
			LinkedListNode<T> result = base.AddLast(newitem);
			Map[ikey] = result;
			return result;
		}
		public LinkedListNode<T> AddLast(T newitem, bool failifexists)
		{
			return AddLast(newitem.Key, newitem, failifexists);
		}
		public LinkedListNode<T> AddLast(T newitem)
		{
			return AddLast(newitem.Key, newitem, true);
		}

		#endregion

		#region Removing Items

		/// <summary>
		/// Clear the list.
		/// </summary>
		public void Clear()
		{
			// The map is cleared first so no entry is left pointing at nodes the base list has
			// dropped.
			Map.Clear();
			base.Clear();
		}


		/// <summary>
		/// Remove an item by LinkedListNode.
		/// </summary>
		/// <param name="node">A node describing the item to remove.</param>
		/// <returns>True or false depending on whether the item was removed or not.</returns>
		public bool Remove(LinkedListNode<T> node)
		{
			if (node == null) return false;
			// Removal goes by the node's item key, so if the map holds that key for a different
			// node, that other node is the one removed.
			return Remove(node.Value);
		}


		/// <summary>
		/// Remove an item by it's key.
		/// This is the main, most efficient remove available.
		/// </summary>
		/// <param name="item">The Item to remove.</param>
		/// <returns>True or false depending on whether the item was removed or not.</returns>
		public bool Remove(T item)
		{
			if ((object)item == null) return false;
			// The cast to object allows the null test whatever T is.
			return Remove(item.Key);
		}


		/// <summary>
		/// Remove an item by its key.
		/// </summary>
		/// <param name="key">The key of the item to remove.</param>
		/// <returns>True or false depending on whether the item was removed or not.</returns>
		public bool Remove(string key)
		{
			if (key == null || key == "") return false;
			string ikey = key.ToUpper();
			if (!Map.ContainsKey(ikey)) return false;
			LinkedListNode<T> node = Map[ikey];
			// The map entry is dropped before the list removal, so a null node still clears its
			// stale entry.
			Map.Remove(ikey);
			if (node == null) return false;
			base.Remove(node);
			return true;
		}


		/// <summary>
		/// Remove the first item in the list.
		/// </summary>
		public void RemoveFirst()
		{
			if (First == null) return;
			// FindKey is a linear scan of the map, so each end removal costs O(n) in the key
			// count.
			string ikey = FindKey(First);
			// A node with no map entry is left in the list rather than removed.
			if (ikey == null) return;
			Map.Remove(ikey);
			base.RemoveFirst();
		}


		/// <summary>
		/// Remove the last item in the list.
		/// </summary>
		public void RemoveLast()
		{
			if (Last == null) return;
			string ikey = FindKey(Last);
			if (ikey == null) return;
			Map.Remove(ikey);
			base.RemoveLast();
		}
		/// <summary>
		/// Retrieve an item by LinkedListNode (slow!), and return the corresponding key (or null).
		/// This is a very slow routine - and I don't think we need it - because it effectively means we
		/// would have to assume this type of Node is a TreeItem!! But unlikely we should ever want to
		/// do this, as we don't usually have other details except an item. That would allow us to quickly
		/// pull out the key (if required).
		/// If given a pointer, we usually already know the answer!!
		/// </summary>
		/// <param name="t">The item to search on</param>
		/// <returns>A string key, or null if not found.</returns>
		public string FindKey (LinkedListNode<T> t)
		{
			// The scan compares node references, not item values, so only the exact node
			// registered for a key matches.
			Dictionary<string, LinkedListNode<T>>.KeyCollection keys = Map.Keys;
			if (keys == null) return null;
			foreach (string key in keys)
			{
				if (Map[key] == t) return key;
			}
			return null;
		}
		#endregion

		#region Retrieval

		/// <summary>
		/// This routine will check for the existence of an item.
		/// If one is not found it will create one and return it.
		/// The idea here is that we use the create option if we can then 'alter' the record at will,
		/// so that if it's not there we'll create an empty one (and return a pointer to it in the create call),
		/// and if the 'get' is the second operation on that key - to alter the record - it will find it.
		/// <br/>In this case we do not set the flag.
		/// </summary>
		/// <param name="key">The key of the item to retrieve, or create.</param>
		/// <param name="create">True if want to create, and a flag as to whether it was newly created.</param>
		/// <returns>A pointer to the item.</returns>
		public T Get(string key, ref bool create)
		{
			if (key == null || key == "") return default(T);
			string ikey = key.ToUpper();
			if (!Map.ContainsKey(ikey))
			{
				// create is read as input here; when it is true it is left true on return to show
				// a new item was made.
				if (create == false) return default(T);
				T n = default(T);
				// For a reference type default(T) is null, so a fresh instance is built; for a
				// value type default(T) is already a usable value.
				if ((object)n == null)
				{
					n = (T)Activator.CreateInstance(typeof(T));
				}
				else
				{
					n = default(T);
				}
				// The item is stored under the caller's key, not under the new item's own Key,
				// which may differ or be empty.
				AddLast(key, n, true);
				return n;
			}
			LinkedListNode<T> node = Map[ikey];
			// Found items clear the flag so the caller can tell an existing item from a created
			// one.
			create = false;
			return node.Value;
		}

		/// <summary>
		/// Retrieval (get) a given item. The create flag will be set to false automatically.
		/// </summary>
		/// <param name="key">The key of the item to retrieve, or create.</param>
		/// <returns>A pointer to the item.</returns>
		public T Get(string key)
		{
			bool n = false;
			// Passing false means this overload never creates.
			return Get(key, ref n);
		}

		#endregion


		/// <summary>
		/// Override the Add, so that it optionally checks for existence of the key,
		/// and maintains the menu, regardless of the way someone sets the item.
		/// </summary>
		/// <param name="item">The item to add</param>
		public override void Add(T item)
		{
			// Add refuses duplicate keys and returns nothing, so a refused item is silently not
			// added.
			AddLast(item);
		}


		/// <summary>
		/// Synchronize the dictionary with the underlying linked list.
		/// Don't need to use this, but it's maintained for compatibility with other types of storage structure
		/// implemented later, that combine the other functionality with a dynamic dictionary.
		/// This list already has that functionality but the constructor requires a list of strings of the keys.
		/// </summary>
		/// <returns>True if the synchronization succeeded; false on duplicate keys encountered or null list.</returns>
		public bool Synchronize()
		{
			// The map is built aside and only swapped in on success, so a duplicate leaves the
			// current map unchanged.
			Dictionary<string, LinkedListNode<T>> tstmap = new Dictionary<string, LinkedListNode<T>>();
			for (LinkedListNode<T> t = First; t != null; t = t.Next)
			{
				// A null item or item key throws here.
				string ikey = t.Value.Key.ToUpper();
				if (tstmap.ContainsKey(ikey)) return false;
				tstmap.Add(ikey, t);
			}
			Map = tstmap;
			return true;
		}

		/// <summary>
		/// Remap an existing Keyed list, completely.
		/// </summary>
		/// <param name="keylist">An array of keys in the order given in the list.</param>
		/// <returns>True if successful; false if not.</returns>
		public bool ReMap(string[] keylist)
		{
			if (keylist == null) return false;
			// Keys pair with nodes by position, so the array length must equal the node count.
			if (keylist.Length != this.Count) return false;
			for (int i = 0; i < keylist.Length; i++)
			{
				// All entries are checked before any mapping so a bad entry fails without partial
				// work.
				if (keylist[i] == null || keylist[i] == "") return false;
			}
			string ikey;
			Dictionary<string, LinkedListNode<T>> tstmap = new Dictionary<string, LinkedListNode<T>>();
			LinkedListNode<T> t = First;
			int j = 0;
			while (t != null)
			{
				// Key j goes to the j-th node from First; the items' own Key values are not
				// consulted or changed.
				ikey = keylist[j].ToUpper();
				// Two keys equal after upper-casing, such as "a" and "A", count as duplicates.
				if (tstmap.ContainsKey(ikey)) return false;
				tstmap.Add(ikey, t);
				t = t.Next;
				j++;
			}
			Map = tstmap;
			return true;
		}

		/// <summary>
		/// Allow any item key to be changed without altering its position by remapping it.
		/// </summary>
		/// <param name="oldname"></param>
		/// <param name="newname"></param>
		/// <returns></returns>
		public bool RenameKey(string oldname, string newname)
		{
			// Sanity - this would break lots of things.
			if (oldname == null || oldname == "" || newname == null || newname == "") return false;
			string oldikey = oldname.ToUpper();
			string newikey = newname.ToUpper();
			// Only the map entry moves; the item's own Key property is not updated.
			if (!Map.ContainsKey(oldikey)) return false;
			if (newikey != oldikey && Map.ContainsKey(newikey)) return false;
			LinkedListNode<T> node = Map[oldikey];
			Map.Remove(oldikey);
			// A new key already mapped to another item was refused above, so the old mapping is
			// kept on a clash.
			Map.Add(newikey, node);
			return true;
		}

	}


	// --------------- KeyedList class without the string key constraint:

	/// <summary>
	/// Derived from SerializableLinkedList.
	/// A LinkedList (aka List in our parlance) which overlays a dictionary of nodes, keyed by a key of type U.
	/// Note that this list does NOT guarantee that the item of type T itself provides its own key - because T does not have to
	/// provide it - so instead this class provides a delegate to retrieve the key.
	/// Hence, you MUST call synchronize at some point before the internal dictionary of this list is fully valid.
	/// Created 31/3/2015.
	/// </summary>
	/// <typeparam name="U">The type of the key.</typeparam>
	/// <typeparam name="T">The type of the item in the list.</typeparam>
	public class KeyedList<U, T> : SerializableLinkedList<T>
	{
		/// <summary>
		/// Implement a function pointer type of delegate that can be passed in in order to allow the list
		/// to know how to get the key from the item.
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public delegate U GetKeyDelegate(T item);
		/// <summary>
		/// The instance of the delegate.
		/// </summary>
		protected GetKeyDelegate m_getkeydelegate = null;


		/// <summary>
		/// A map of the items in this list.
		/// (Note the 'behind the scenes' Linked list can be accessed via the base class.)
		/// Keyed by U and returns a list of LinkedListNode pointers.
		/// </summary>
		protected Dictionary<U, LinkedListNode<T>> m_map = new Dictionary<U, LinkedListNode<T>>();


		#region Accessors - By String Key

		/// <summary>
		/// Implement an indexer on our underling dictionary.
		/// I.e. given a string key, return a specific inventory item we have.
		/// (Note the 'behind the scenes' Linked list can be accessed via the base class.)
		/// </summary>
		/// <param name="key">The key to query the list with.</param>
		/// <returns>
		/// An item of type T with the given key.
		/// If not present in the list, this routine returns 'default(T)' if not found.
		/// </returns>
		public T this[U key]
		{
			get
			{
				// Unlike the string-keyed list, a missing key yields default(T) instead of
				// throwing; a null key still throws from the dictionary.
				if (m_map.ContainsKey(key))
					return m_map[key].Value;
				else
					return default(T);
			}
		}

		#endregion


		/// <summary>
		/// Construct.
		/// </summary>
		/// <param name="getkeydelegate">The delegate to pass in so the list can retrieve the key from T.</param>
		private void construct(GetKeyDelegate getkeydelegate)
		{
			// Every key-less add and Synchronize call the delegate, so it is required up front.
			if (getkeydelegate == null)
				throw new System.ArgumentNullException("Must supply a delegate to retrieve key from item type.");
			m_getkeydelegate = getkeydelegate;
		}


		/// <summary>
		/// Create an empty list.
		/// </summary>
		/// <param name="getkeydelegate"></param>
		public KeyedList(GetKeyDelegate getkeydelegate)
		{
			construct(getkeydelegate);
		}

		/// <summary>
		/// This version allows you to create a list, and then populate it with a pre-existing List to start with, and then Synchronize.
		/// </summary>
		/// <param name="getkeydelegate"></param>
		/// <param name="initiallist"></param>
		public KeyedList(GetKeyDelegate getkeydelegate, IEnumerable<T> initiallist)
			: base(initiallist)
		{
			construct(getkeydelegate);
			// The base constructor fills only the linked list, so the map must be rebuilt from the
			// items here; a duplicate key cannot be mapped, so it throws.
			if (!this.Synchronize())
				throw new System.ArgumentException("The initial list holds items with duplicate keys.");
		}


		/// <summary>
		/// Deterministic routine of whether this list contains the given key.
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool ContainsKey(U key)
		{
			return m_map.ContainsKey(key);
		}


		#region Adding Items With A Specified Key

		/// <summary>
		/// Add the new item directly after the specified position.
		/// </summary>
		/// <param name="pos">The position to add to.</param>
		/// <param name="key">The key of the item to add.</param>
		/// <param name="newitem">The new item to add.</param>
		/// <param name="failifexists">True to not perform the add if the key exists.</param>
		/// <returns>The LinkedListNode containing the item; null if key is in use by another item and override not enabled.</returns>
		public LinkedListNode<T> AddAfter(LinkedListNode<T> pos, U key, T newitem, bool failifexists)
		{
			// A null key is rejected by exception here, whereas the string-keyed list returns
			// null.
			if (key == null)
				throw new System.ArgumentNullException("A Key cannot be null.");

			// With failifexists false an existing key is repointed and the old node stays in the
			// list unmapped.
			if (failifexists && m_map.ContainsKey(key)) return null;
			LinkedListNode<T> result = base.AddAfter(pos, newitem);
			m_map[key] = result;
			return result;
		}
		public LinkedListNode<T> AddAfter(LinkedListNode<T> pos, T newitem, bool failifexists)
		{
			// The key delegate is called for every key-less add.
			return AddAfter(pos, m_getkeydelegate(newitem), newitem, failifexists);
		}
		public LinkedListNode<T> AddAfter(LinkedListNode<T> pos, T newitem)
		{
			return AddAfter(pos, m_getkeydelegate(newitem), newitem, true);
		}


		/// <summary>
		/// See AddAfter, which is now obsolete.
		/// Add the new item directly before the specified position.
		/// </summary>
		/// <param name="pos"></param>
		/// <param name="key">The key of the item to add.</param>
		/// <param name="newitem">The new item to add.</param>
		/// <param name="failifexists">True to not perform the add if the key exists.</param>
		/// <returns>The LinkedListNode containing the item; null if key is in use by another item and override not enabled.</returns>
		public LinkedListNode<T> AddBefore(LinkedListNode<T> pos, U key, T newitem, bool failifexists)
		{
			if (key == null)
				throw new System.ArgumentNullException("A Key cannot be null.");

			// Same duplicate rule as AddAfter.
			if (failifexists && m_map.ContainsKey(key)) return null;
			LinkedListNode<T> result = base.AddBefore(pos, newitem);
			m_map[key] = result;
			return result;
		}
		public LinkedListNode<T> AddBefore(LinkedListNode<T> pos, T newitem, bool failifexists)
		{
			return AddBefore(pos, m_getkeydelegate(newitem), newitem, failifexists);
		}
		public LinkedListNode<T> AddBefore(LinkedListNode<T> pos, T newitem)
		{
			return AddBefore(pos, m_getkeydelegate(newitem), newitem, true);
		}


		/// <summary>
		/// See AddAfter, which is now obsolete.
		/// Add the new item directly before the start of the list.
		/// </summary>
		/// <param name="key">The key of the item to add.</param>
		/// <param name="newitem">The new item to add.</param>
		/// <param name="failifexists">True to not perform the add if the key exists.</param>
		/// <returns>The LinkedListNode containing the item; null if key is in use by another item and override not enabled.</returns>
		public LinkedListNode<T> AddFirst(U key, T newitem, bool failifexists)
		{
			if (key == null) throw new System.ArgumentNullException("A Key cannot be null.");

			// Same duplicate rule as AddAfter.
			if (failifexists && m_map.ContainsKey(key)) return null;
			LinkedListNode<T> result = base.AddFirst(newitem);
			m_map[key] = result;
			return result;
		}
		public LinkedListNode<T> AddFirst(T newitem, bool failifexists)
		{
			return AddFirst(m_getkeydelegate(newitem), newitem, failifexists);
		}
		public LinkedListNode<T> AddFirst(T newitem)
		{
			return AddFirst(m_getkeydelegate(newitem), newitem, true);
		}


		/// <summary>
		/// See AddAfter, which is now obsolete.
		/// Add the new item directly after the end of the list.
		/// </summary>
		/// <param name="key">The key of the item to add.</param>
		/// <param name="newitem">The new item to add.</param>
		/// <param name="failifexists">True to not perform the add if the key exists.</param>
		/// <returns>The LinkedListNode containing the item; null if key is in use by another item and override not enabled.</returns>
		public LinkedListNode<T> AddLast(U key, T newitem, bool failifexists)
		{
			if (key == null) throw new System.ArgumentNullException("A Key cannot be null.");

			// Same duplicate rule as AddAfter.
			if (failifexists && m_map.ContainsKey(key)) return null;
			LinkedListNode<T> result = base.AddLast(newitem);
			m_map[key] = result;
			return result;
		}
		public LinkedListNode<T> AddLast(T newitem, bool failifexists)
		{
			return AddLast(m_getkeydelegate(newitem), newitem, failifexists);
		}
		public LinkedListNode<T> AddLast(T newitem)
		{
			return AddLast(m_getkeydelegate(newitem), newitem, true);
		}

		#endregion


		#region Removing Items

		/// <summary>
		/// Clear the list.
		/// </summary>
		public void Clear()
		{
			// The map is cleared first so no entry is left pointing at dropped nodes.
			m_map.Clear();
			base.Clear();
		}


		/// <summary>
		/// Remove an item by its key.
		/// </summary>
		/// <param name="key">The key of the item to remove.</param>
		/// <returns>True or false depending on whether the item was removed or not.</returns>
		public bool Remove(U key)
		{
			if (!m_map.ContainsKey(key)) return false;
			LinkedListNode<T> node = m_map[key];
			// The map entry is dropped before the list removal, so a null node still clears its
			// stale entry.
			m_map.Remove(key);
			if (node == null) return false;
			base.Remove(node);
			return true;
		}


		/// <summary>
		/// Remove the first item in the list.
		/// </summary>
		public void RemoveFirst()
		{
			if (First == null) return;
			// FindKey is a linear scan of the map.
			U iKey = this.FindKey(First);
			// A node with no map entry is left in place; for a value-type U the null test never
			// holds.
			if (iKey == null) return;
			m_map.Remove(iKey);
			base.RemoveFirst();
		}


		/// <summary>
		/// Remove the last item in the list.
		/// </summary>
		public void RemoveLast()
		{
			if (Last == null) return;
			U iKey = this.FindKey(Last);
			if (iKey == null) return;
			m_map.Remove(iKey);
			base.RemoveLast();
		}


		/// <summary>
		/// Retrieve an item by LinkedListNode (slow!), and return the corresponding key (or null).
		/// This is a very slow routine - and I don't think we need it - because it effectively means we
		/// would have to assume this type of Node is a TreeItem!! But unlikely we should ever want to
		/// do this, as we don't usually have other details except an item. That would allow us to quickly
		/// pull out the key (if required).
		/// If given a pointer, we usually already know the answer!!
		/// </summary>
		/// <param name="t">The item to search on</param>
		/// <returns>A string key, or null if not found.</returns>
		public U FindKey(LinkedListNode<T> t)
		{
			// Matches by node reference; default(U) is returned when nothing matches.
			Dictionary<U, LinkedListNode<T>>.KeyCollection keys = m_map.Keys;
			if (keys == null) return default(U);
			foreach (U ikey in keys)
			{
				if (m_map[ikey] == t) return ikey;
			}
			return default(U);
		}


		#endregion


		/// <summary>
		/// Override the add, so that it optionally checks for existence of the key,
		/// and maintains the menu, regardless of the way someone sets the item.
		/// </summary>
		/// <param name="item">The item to add.</param>
		public override void Add(T item)
		{
			AddLast(item);
		}


		/// <summary>
		/// Entirely synchronize the dictionary from the underlying linked list.
		/// This is slower than other versions of this list (where the T type provides us with a key itself), but
		/// this version cannot be sure the T type can provide the key, so we need the slower way of asking for the key info.
		/// Prefer to use the other type of list, if we want the key to more readily be retrieved by the list!
		/// This is useful to use on a list containing unkeyed items only.
		/// </summary>
		/// <returns>On success returns true, on duplicate keys, or an empty key returned returns false.</returns>
		public bool Synchronize()
		{
			Dictionary<U, LinkedListNode<T>> tstmap = new Dictionary<U, LinkedListNode<T>>();
			for (LinkedListNode<T> t = First; t != null; t = t.Next)
			{
				// Keys come from the delegate, so a delegate that returns null throws on the
				// dictionary Add.
				U u = m_getkeydelegate(t.Value);
				if (tstmap.ContainsKey(u))
					return false;
				tstmap.Add(u, t);
			}
			m_map = tstmap;
			return true;
		}


		/// <summary>
		/// Remap an existing Keyed list, completely.
		/// The supplied list is only validated (same length as the list, no empty entries); the keys themselves
		/// are rebuilt from the items by the key delegate.
		/// </summary>
		/// <param name="keylist">An array of new keys.</param>
		/// <returns>True if the map could be completely updated with no duplicates,
		/// and future accessors will return the correct nodes; false on any failure within.</returns>
		public bool ReMap(string[] keylist)
		{
			if (keylist == null) return false;
			// The array is only validated; its strings are never used as keys.
			if (keylist.Length != this.Count) return false;
			for (int i = 0; i < keylist.Length; i++)
			{
				if (keylist[i] == null || keylist[i] == "") return false;
			}
			U iKey;
			Dictionary<U, LinkedListNode<T>> tstmap = new Dictionary<U, LinkedListNode<T>>();
			LinkedListNode<T> t = First;
			int j = 0;
			while (t != null)
			{
				// Keys are taken from the delegate, not from keylist, so this gives the same map
				// as Synchronize.
				iKey = m_getkeydelegate(t.Value);
				if (tstmap.ContainsKey(iKey)) return false;
				tstmap.Add(iKey, t);
				t = t.Next;
				// j tracks position but nothing reads it.
				j++;
			}
			m_map = tstmap;
			return true;
		}


		/// <summary>
		/// Allow any item key to be changed without altering its position by remapping it.
		/// </summary>
		/// <param name="oldvalue"></param>
		/// <param name="newvalue"></param>
		/// <returns></returns>
		public bool ChangeKey(U oldvalue, U newvalue)
		{
			if (newvalue == null)
				throw new System.ArgumentNullException("A Key cannot be null.");

			if (!m_map.ContainsKey(oldvalue)) return false;
			if (!m_map.Comparer.Equals(oldvalue, newvalue) && m_map.ContainsKey(newvalue)) return false;
			LinkedListNode<T> node = m_map[oldvalue];
			m_map.Remove(oldvalue);
			// A newvalue already mapped to another item was refused above, so the old mapping is
			// kept on a clash.
			m_map.Add(newvalue, node);
			return true;
		}


		/// <summary>
		/// RetrieveThe list of all keys - if we want to do something like calculate a histogram of keys to make a new map out
		/// of all the keys in the current one.
		/// </summary>
		/// <returns>The list of all keys currently present, in a linked list.</returns>
		public LinkedList<U> GetAllKeys()
		{
			// This is a snapshot in dictionary order, not list order; later changes to the map do
			// not show in it.
			return new LinkedList<U>(m_map.Keys);
		}
	}


	// -------------- SortedKeyedList (extension of KeyedList) -------------

	/// <summary>
	/// Implements a specialized kind of key list that contains a predefined sort
	/// function that can perform arbitrary sorting by user defined ordering.
	/// </summary>
	/// <typeparam name="U">The key type</typeparam>
	/// <typeparam name="T">The item type</typeparam>
	public class SortedKeyedList<U,T> : KeyedList<U, T>
	{
		/// <summary>
		/// Define the type of delegate to be used in this 'typed' SerializableLinkedList.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public delegate int CompareDelegate(T a, T b);

		/// <summary>
		/// An instance of that delegate.
		/// </summary>
		private CompareDelegate compare;

		/// <summary>
		/// Construct a list with a given comparer.
		/// </summary>
		/// <param name="getkeydelegate">The delegate to retrieve the key from T.</param>
		/// <param name="comparedelegate">The compare delegate to use when performing the sort.</param>
		public SortedKeyedList(GetKeyDelegate getkeydelegate, CompareDelegate comparedelegate)
			: base(getkeydelegate)
		{
			// Add walks the list with this comparer on every insert, so it is required up front.
			if (comparedelegate == null)
				throw new System.ArgumentNullException("Must supply a compare delegate.");
			compare = comparedelegate;
		}


		/// <summary>
		/// Override add in our parent - but without the key - because we sort by the item, irrespective of key.
		/// This overrides the additem function that is used by the KeyedList parent without a key specification.
		/// </summary>
		/// <param name="item"></param>
		public override void Add(T item)
		{
			LinkedListNode<T> p = null;
			for (LinkedListNode<T> n = First; n != null; n = n.Next)
			{
				// Only a strictly smaller result stops the walk, so an item equal to existing ones
				// goes after them and equal items keep insertion order.
				if (compare(item, n.Value) < 0)
				{
					p = n;
					break;
				}
			}
			if (p != null)
			{
				// The key-less overloads refuse duplicate keys, so a duplicate is not inserted and
				// nothing reports it.
				AddBefore(p, item);
			}
			else
			{
				AddLast(item);
			}
		}
	}


	// --------------- LinkedListSpan ------------------

	/// <summary>
	/// Describes a span (i.e. a start and an end), in a linked list. 
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class LinkedListSpan<T>
	{
		public LinkedListNode<T> Start;
		public LinkedListNode<T> End;

		/// <summary>
		/// The default constructor.
		/// </summary>
		public LinkedListSpan()
		{
			Start = null;
			End = null;
		}


		/// <summary>
		/// A constructor that allows the start and end to be supplied.
		/// </summary>
		/// <param name="start">The start node.</param>
		/// <param name="end">The end node.</param>
		public LinkedListSpan(LinkedListNode<T> start, LinkedListNode<T> end)
		{
			Start = start;
			End = end;
		}
	}
}
