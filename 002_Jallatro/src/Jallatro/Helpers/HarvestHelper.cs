/*
 * Harvests every HarvestableObjectBehaviour among the grid manager's items in one call, sums what
 * each yields, and reports one HarvestAll trigger to objectives.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Jallatro.Data;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

namespace Jallatro.Helpers
{
	public class HarvestHelper : MonoBehaviourSingleton<HarvestHelper>
	{
		public bool isHarvestingAll
		{
			get
			{
				return m_isHarvestingAll;
			}
		}

		private bool m_isHarvestingAll;
		private int m_harvestAllAmount;

		/// <summary>
		/// Harvests the building locally
		/// </summary>
		/// <returns>amount harvested</returns>
		public int HarvestAll()
		{
			// The flag rejects a nested call while a pass runs; a missing grid manager also yields
			// 0.
			if(m_isHarvestingAll || GridSystemManager.instance == null)
			{
				return 0;
			}

			var gObjs = GridSystemManager.instance.items;

			var harvestList = GameObjectUtil.GetComponents<HarvestableObjectBehaviour>(gObjs, false);

			m_isHarvestingAll = true;
			m_harvestAllAmount = 0;

			IEnumerator harvestAll = DoHarvestAll(harvestList);
			// Draining the enumerator runs every harvest at once, and nothing waits on the yielded
			// WaitForSeconds.
			while(harvestAll.MoveNext()) { }

			m_isHarvestingAll = false;

			// Report the big harvest to objectives
			ObjectiveHelper.instance.IncrementTriggerObjectives("HarvestAll", 1);

			return m_harvestAllAmount;
		}

		private IEnumerator DoHarvestAll(List<HarvestableObjectBehaviour> harvestList)
		{
			foreach(var currHarvestObj in harvestList)
			{
				// Destroyed Unity objects compare equal to null, so they are skipped.
				if(currHarvestObj == null)
				{
					// Catch instance where the object no longer exist in our list
					continue;
				}

				m_harvestAllAmount += currHarvestObj.Harvest();
				yield return new WaitForSeconds(0.1f);
			}
		}
	}
}
