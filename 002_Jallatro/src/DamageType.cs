/*
 * Damage kinds as bit flags; each owns one bit, so they combine.
 */
using UnityEngine;

[System.Flags]
public enum DamageType {
	Arrows = 1<<0,
	Magic = 1<<1,
	Fire = 1<<2,
	Frost = 1<<3
}
