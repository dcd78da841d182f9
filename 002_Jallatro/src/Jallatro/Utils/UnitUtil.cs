/*
 * Classifies unit game objects and reads their health. A unit counts as an NPC when its NPC
 * PlayMaker FSM exists and is enabled. It counts as a minion when its name contains one of the
 * listed substrings, and as a guild boss only while guild boss mode is active and the unit is on
 * layer 17. Hit point reads return 0 when the unit has no UnitStats component.
 */
using Jallatro.Helpers;
using UnityEngine;

namespace Jallatro.Utils
{
	public class UnitUtil
	{
		public static bool IsNPC(GameObject unit)
		{
			PlayMakerFSM playMakerFSM = PlayMakerUtil.GetPlayMakerFSM(unit, PlayMakerFsmName.NPC);
			if(playMakerFSM != null && playMakerFSM.enabled)
			{
				return true;
			}
			
			return false;
		}
		
		public static bool IsMinion(GameObject unit)
		{
			if(unit.name.Contains("Order_Crossbowminion") || unit.name.Contains("CityGuard") || unit.name.Contains("RockGuardian") || unit.name.Contains("Order_MageMinion") || unit.name.Contains("Order_TankMinion"))
			{
				return true;
			}
			
			return false;
		}

		public static bool IsGuildBoss(GameObject unit)
		{
			if(GuildBossHelper.instance.IsGuildBossMode() && unit.layer == 17)
			{
				return true;
			}
			
			return false;
		}
		
		public static float GetHitPoints(GameObject unit)
		{
			UnitStats unitStats = unit.GetComponent<UnitStats>();
			if(unitStats != null)
			{
				return unitStats.HitPoints;
			}
			return 0;
		}
		
		public static float GetMaxHitPoints(GameObject unit)
		{
			UnitStats unitStats = unit.GetComponent<UnitStats>();
			if(unitStats != null)
			{
				return unitStats.MaxHitPoints;
			}
			return 0;
		}
	}
}
