/*
 * Bit flags for filtering: each value is a distinct power of two, so options combine with bitwise
 * OR, and None means no bits set.
 */
using System;

[Flags]
public enum FilterOption
{
	None = 0,
	LevelFusionEligible = 1,
	RankFusionEligible = 2,
	SkillUpEligible = 4,
	SchoolFire = 8,
	SchoolIce = 16,
	SchoolArcane = 32,
	SchoolLight = 64,
	SchoolDark = 128,
	RarityCommon = 256,
	RarityUncommon = 512,
	RarityRare = 1024,
	RarityEpic = 2048,
	RarityLegendary = 4096,
	RarityMythic = 8192,
	ClassMelee = 16384,
	ClassRanged = 32768,
	ClassCaster = 65536,
	ClassRing = 131072,
	ClassAmulet = 262144
}
