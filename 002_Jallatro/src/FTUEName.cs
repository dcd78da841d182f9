/*
 * Identifies FTUE steps by fixed numbers, with zero reserved for Invalid.
 */
using UnityEngine;

public enum FTUEName
{
	Invalid = 0,

	FTUELevel1 = 1,
	FTUELevel2 = 2,
	FTUERubies = 3,
	FTUERaid1Start = 4,
	FTUERewards = 5,
	FTUECity = 6
}
