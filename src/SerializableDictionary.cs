/*
 * Lets Unity serialize a Dictionary by copying it into parallel key and value arrays before
 * serialization and rebuilding it from them afterwards. The [Serializable] subclasses fix K and V
 * to concrete types so Unity can serialize them. New returns an instance whose dictionary is
 * already created.
 */
using System.Collections.Generic;
using UnityEngine;
using System;


public abstract class SerializableDictionary<K, V> : ISerializationCallbackReceiver
{
	[SerializeField]
	private K[] keys;
	[SerializeField]
	private V[] values;

	public Dictionary<K, V> dictionary;

	public static T New<T>() where T : SerializableDictionary<K,V>, new()
	{
		T dict = new T();
		dict.dictionary = new Dictionary<K, V>();
		return dict;
	}

	// save the dictionary to arrays
	public void OnBeforeSerialize() 
	{
		// The dictionary must not be null here, so create instances through New.
		var count = dictionary.Count;
		keys = new K[count];
		values = new V[count];

		var i = 0;
		foreach (var kvp in dictionary)
		{
			keys[i] = kvp.Key;
			values[i] = kvp.Value;
			i++;
		}
	}
	// load dictionary from arrays
	public void OnAfterDeserialize() 
	{
		// A duplicate key keeps its last value, and a values array shorter than keys throws.
		var c = keys.Length;
		dictionary = new Dictionary<K, V>(c);
		
		for (int i = 0; i < c; i++)
			dictionary[keys[i]] = values[i];

		// Cleared after loading; OnBeforeSerialize rebuilds both arrays from the dictionary.
		keys = null;
		values = null;
	}
}

[Serializable]
public class StringIntDictionary : SerializableDictionary<string, int> {}

[Serializable]
public class StringFloatDictionary : SerializableDictionary<string, float> {}

[Serializable]
public class GameObjectFloatDictionary : SerializableDictionary<GameObject, float> {}
