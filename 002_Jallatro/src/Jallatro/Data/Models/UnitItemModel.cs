/*
 * Holds a unit's squad and spawn state, its building, its ability levels and its equipment by
 * slot. Pack turns these into string-keyed dictionaries. The equipment and building ids are what
 * ItemModelList reads when it detaches removed items.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Jallatro.Serialization;
using Jallatro.Utils;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class UnitItemModel : ExperientialItemModel
	{
		[DefaultValue(false)]
		public bool isInSquad;
		
		/// <summary>
		/// The DefaultValue matches the initializer, so with Json.NET default-value handling a -1
		/// counts as the default.
		/// </summary>
		[DefaultValue(-1)]
		public int squadPosition = -1;
		
		[DefaultValue(-1)]
		public int spawnPosition = -1;
		
		/// <summary>
		/// ItemModelList reads this id to take the unit out of that building's defenders when the
		/// unit is removed.
		/// </summary>
		public string buildingObjectId;
		
		public Dictionary<int, int> abilityLevels = new Dictionary<int, int>();
		
		public Dictionary<EquipmentSlot, string> equipmentObjectIds = new Dictionary<EquipmentSlot, string>();
		
		public ArenaSlotModel arenaSlot;

		public GuildBossSlotModel guildBossSlot;

		public UnitItemModel()
		{
		}

		public override ItemType type
		{
			get { return ItemType.UnitItem; }
		}

		public override Dictionary<string, object> Pack()
		{
			Dictionary<string, object> dic = base.Pack();
			
			// The converter rewrites the int-keyed ability levels as a string-keyed dictionary for
			// the packed form.
			TypeConverter abilityLevelsConverter = new EnumDictionaryTypeConverter<int, int>();
			dic["abilityLevels"]  = abilityLevelsConverter.ConvertTo(abilityLevels, typeof(Dictionary<string, object>)) as Dictionary<string, object>;
				
			// The slot-keyed equipment ids are converted the same way, to string keys.
			TypeConverter equipmentObjectIdsConverter = new EnumDictionaryTypeConverter<EquipmentSlot, string>();
			dic["equipmentObjectIds"] = equipmentObjectIdsConverter.ConvertTo(equipmentObjectIds, typeof(Dictionary<string, object>)) as Dictionary<string, object>;

			// If we use normal Json serialization then JSONUtil doens't work as desired
			if (dic["arenaSlot"] is JObject)
			{
				dic["arenaSlot"] = JSONUtil.ConvertJObject(dic["arenaSlot"] as JObject);
			}

			// Remove all guild boss records
			if (dic.ContainsKey("guildBossSlot"))
			{
				dic.Remove("guildBossSlot");
			}

			return dic;
		}
		
		/// <summary>
		/// Against another unit this uses the base ordering; against any other object it returns 0.
		/// </summary>
		public override int CompareTo(Object obj)
		{
			int compareValue = 0;
			if (obj is UnitItemModel)
			{
				if (compareValue == 0)
				{
					compareValue = base.CompareTo(obj);
				}
			}
			return compareValue;
		}
	}
}
