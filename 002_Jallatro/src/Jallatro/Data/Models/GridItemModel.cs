/*
 * Item that can sit on the world grid, with coordinates and rotation. Pack adds the coordinates'
 * own packed form to the base item dictionary, and the type property is kept out of JSON.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Jallatro.Data.Config;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class GridItemModel : ItemModel
	{
		public bool isInWorld;
		public GridCoordinates coords;
		[DefaultValue(0)] public int rotation;

		public GridItemModel() : base() { }

		[Newtonsoft.Json.JsonIgnore]
		public override ItemType type
		{
			get { return ItemType.GridItem; }
		}

		public override Dictionary<string, object> Pack()
		{
			Dictionary<string, object> props = base.Pack();
			props["coords"] = coords.Pack();
			return props;
		}
	}
}
