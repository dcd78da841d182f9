/*
 * Holds a road item as a path of grid coordinates and adds that path to its packed form.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class RoadItemModel: ItemModel
	{
		public List<GridCoordinates> gridPath;

		public RoadItemModel()
		{
		}

		/// <summary>
		/// The type is fixed by the class, so it is kept out of the JSON.
		/// </summary>
		[JsonIgnore]
		public override ItemType type
		{
			get { return ItemType.RoadItem; }
		}

		public override Dictionary<string, object> Pack()
		{
			Dictionary<string, object> dic = base.Pack();

			// The JSON round trip turns each GridCoordinates into a plain string-keyed dictionary,
			// so the packed form holds only generic values.
			dic["gridPath"] = JsonConvert.DeserializeObject<Dictionary<string, object>[]>(JsonConvert.SerializeObject(gridPath));

			return dic;
		}
	}
}
