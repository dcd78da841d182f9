/*
 * Groups an opponent's user info and items, the unit waves, the keep building and its defender
 * units.
 */
using System.Collections.Generic;

namespace Jallatro.Data.Models
{
	public class PVPOpponentModel
	{
    	public UserInfoModel userInfo;
		public ItemModelList items;
		public List<List<UnitItemModel>> waves;
		public BuildingItemModel keepModel;
		public List<UnitItemModel> defenderModels;
	}
}
