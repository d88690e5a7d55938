using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A dictionary that the serialised assets hold by value; subclasses fix the key and value types
/// and may pass a key comparer (the resource dictionaries ignore case).
/// </summary>
[Serializable]
public class SerializableDictionary<TKey, TValue> : DrawableDictionary, IEnumerable<KeyValuePair<TKey, TValue>>
{
	private readonly Dictionary<TKey, TValue> _dictionary;

	public SerializableDictionary()
	{
		_dictionary = new Dictionary<TKey, TValue>();
	}

	public SerializableDictionary(IEqualityComparer<TKey> comparer)
	{
		_dictionary = new Dictionary<TKey, TValue>(comparer);
	}

	public TValue this[TKey key]
	{
		get { return _dictionary[key]; }
		set { _dictionary[key] = value; }
	}

	public ICollection<TKey> Keys { get { return _dictionary.Keys; } }

	public ICollection<TValue> Values { get { return _dictionary.Values; } }

	public int Count { get { return _dictionary.Count; } }

	public void Add(TKey key, TValue value) { _dictionary.Add(key, value); }

	public bool ContainsKey(TKey key) { return _dictionary.ContainsKey(key); }

	public bool Remove(TKey key) { return _dictionary.Remove(key); }

	public bool TryGetValue(TKey key, out TValue value) { return _dictionary.TryGetValue(key, out value); }

	public void Clear() { _dictionary.Clear(); }

	public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() { return _dictionary.GetEnumerator(); }

	IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
}
