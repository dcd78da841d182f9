/*
 * Serializable VIP settings: the regular and first-purchase bundle names, the prerequisites and
 * the list of VIPTierConfig tiers.
 */
using Jallatro.Data.Entry;
using System.Collections.Generic;
using UnityEngine;

namespace Jallatro.Data.Config 
{
	[System.Serializable]
	public class VIPConfig
	{
		public string bundleName;
		public string firstPurchaseBundleName;
		public List<Dictionary<string,object>> prereqs;
		public List<VIPTierConfig> tiers;
	}
}
