using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Jallatro.Data.Models;

namespace Jallatro.Data.Transactions
{
	/// <summary>
	/// Transaction that saves changes to the city layout.
	/// </summary>
	public class SaveCityTransaction : Transaction
	{
		/// <summary>
		/// The new item that was placed by the user
		/// </summary>
		private ItemModel m_newItem;
		private Dictionary<GridItemModel, Dictionary<string, object>> m_packedItemMap;
		private List<GridItemModel> m_items;
		private RoadItemModel m_road;

		/// <summary>
		/// Constructor for a item transaction
		/// </summary>
		public SaveCityTransaction(string name, Dictionary<string, object> parameters = null, Transaction.TransactionResultDelegate callback = null)
			: base(name, parameters, callback)
        {
        }

		/// <summary>
		/// New item added
		/// </summary>
		[JsonIgnore]
		public ItemModel newItem
		{
			get { return m_newItem; }
			set
			{
				m_newItem = value;

				if (m_newItem != null)
				{
					SetParameter("newItem", m_newItem.Pack());
				}
			}
		}

		/// <summary>
		/// The grid items being moved
		/// </summary>
		[JsonIgnore]
		public List<GridItemModel> items
		{
			get { return m_items; }
			set
			{
				m_items = value;

				if (m_items != null)
				{
					m_packedItemMap = new Dictionary<GridItemModel, Dictionary<string, object>>();
					List<Dictionary<string, object>> packedItems = new List<Dictionary<string, object>>();
					foreach (GridItemModel item in m_items)
					{
						Dictionary<string, object> packedItem = item.Pack();
						packedItems.Add(packedItem);
						m_packedItemMap.Add(item, packedItem);
					}

					SetParameter("items", packedItems);
				}
			}
		}

		/// <summary>
		/// The road tile you are building
		/// </summary>
		[JsonIgnore]
		public RoadItemModel road
		{
			get { return m_road; }
			set
			{
				m_road = value;

				if (m_road != null)
				{
					SetParameter("road", m_road.Pack());
				}
			}
		}

		public override void BeforeExecute()
		{
			base.BeforeExecute();

			if(m_items != null && m_packedItemMap != null)
			{
				foreach(KeyValuePair<GridItemModel, Dictionary<string, object>> item in m_packedItemMap)
				{
					if (!string.IsNullOrEmpty(item.Key.objectId))
					{
						item.Value["objectId"] = item.Key.objectId;
					}
				}
			}
		}
	}
}
