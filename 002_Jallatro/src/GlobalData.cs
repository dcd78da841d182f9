/*
 * Callback type that receives the chosen AllyItem array and a string-to-int cost map.
 */
using UnityEngine;

using Jallatro.Data;

public delegate void MercenarySelectCallback(AllyItem[] items, System.Collections.Generic.Dictionary<string, int> cost);
