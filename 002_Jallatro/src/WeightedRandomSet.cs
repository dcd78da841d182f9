/*
 * Holds items in insertion order with parallel weight and running-total fields, and picks one with
 * probability proportional to its weight. Adding an item adds its weight to the total; nothing is
 * ever removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WeightedRandomSet<T>
{
	public System.Random random = new System.Random();
	public float defaultWeight = 1.0f;
	
	private List<T> m_items = new List<T>();
	private List<float> m_weights = new List<float>();
	private float m_totalWeight;
	
	public WeightedRandomSet()
	{
	}
	
	/// <summary>
	/// Scales a uniform roll in [0, 1) by the total weight, then walks the items, subtracting each
	/// weight until the roll falls under one. With weights [1, 3], a roll of 2.5 passes the first
	/// item, leaving 1.5, which is under 3, so it picks the second. An empty set logs an error and
	/// returns default(T).
	/// </summary>
	public T RollItem()
	{
		float roll = (float) random.NextDouble() * m_totalWeight;

		for (int i = 0; i < m_items.Count; i++)
		{
			var itemWeight = m_weights[i];

			if (roll < itemWeight)
			{
				return m_items[i];
			}

			roll -= itemWeight;
		}

		Debug.LogError("Should never get here");
		return default(T);
	}

	public void AddItem(T item, float weight)
	{
		m_totalWeight += weight;
		
		m_items.Add(item);
		m_weights.Add(weight);
	}
	
	public void AddItem(T item)
	{
		AddItem(item, defaultWeight);
	}
	
	public void AddItems(T[] items)
	{
		foreach (var item in items)
		{
			AddItem(item);
		}
	}

	public int Count
	{
		get { return m_items.Count; }
	}

	public override string ToString()
	{
		var str = "[WeightedRandomSet(" + Count + ")";
		for (int i = 0; i < m_items.Count; i++)
		{
			str += " {" + m_items[i] + ":" + m_weights[i] + "}";
		}
		str += "]";
		
		return str;
	}
}
