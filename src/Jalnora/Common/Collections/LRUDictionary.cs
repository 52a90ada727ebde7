using System;
using System.Collections.Generic;

namespace Jalnora.Common.Collections
{
	/// <summary>
	/// A dictionary that remembers the order of use: reading or writing an entry makes it the most
	/// recently used, and ShrinkTo drops entries from the least recently used end.
	/// </summary>
	public class LRUDictionary<TKey, TValue>
	{
		private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> entries;
		private readonly LinkedList<KeyValuePair<TKey, TValue>> order = new LinkedList<KeyValuePair<TKey, TValue>>();

		public LRUDictionary(int capacity, IEqualityComparer<TKey> comparer)
		{
			entries = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>(capacity, comparer);
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			LinkedListNode<KeyValuePair<TKey, TValue>> node;
			if (entries.TryGetValue(key, out node))
			{
				order.Remove(node);
				order.AddFirst(node);
				value = node.Value.Value;
				return true;
			}
			value = default(TValue);
			return false;
		}

		/// <summary>
		/// Throws when the key is already there, as Dictionary.Add does.
		/// </summary>
		public void Add(TKey key, TValue value)
		{
			entries.Add(key, order.AddFirst(new KeyValuePair<TKey, TValue>(key, value)));
		}

		public TValue this[TKey key]
		{
			set
			{
				LinkedListNode<KeyValuePair<TKey, TValue>> node;
				if (entries.TryGetValue(key, out node))
					order.Remove(node);
				entries[key] = order.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
			}
		}

		/// <summary>
		/// Drops the least recently used entries until at most maxCount are left; each callback, when
		/// given, sees every dropped entry, the first before and the second after its removal.
		/// </summary>
		public void ShrinkTo(int maxCount, Action<TKey, TValue> removing, Action<TKey, TValue> removed)
		{
			while (entries.Count > maxCount)
			{
				KeyValuePair<TKey, TValue> oldest = order.Last.Value;
				if (removing != null)
					removing(oldest.Key, oldest.Value);
				order.RemoveLast();
				entries.Remove(oldest.Key);
				if (removed != null)
					removed(oldest.Key, oldest.Value);
			}
		}
	}
}
