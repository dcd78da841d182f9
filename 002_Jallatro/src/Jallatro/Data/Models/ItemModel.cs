/*
 * Models a named item with an object id. It sorts by name, makes a shallow copy of itself, and
 * packs into a dictionary through a JSON round trip that leaves out its type.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Jallatro.Data.Models
{
    [Serializable]
	public class ItemModel : IComparable, ICloneable
    {
		public string objectId;
		public string name;

		public ItemModel() { }

		public ItemModel(string name)
        {
			this.name = name;
        }

		[JsonIgnore]
		public virtual ItemType type
        {
			get
            {
				return ItemType.Item;
            }
        }

		public object Clone()
		{
			return MemberwiseClone();
		}

		/// <summary>
		/// Objects that are not an ItemModel, null included, compare as equal and return 0.
		/// </summary>
		public virtual int CompareTo(object obj)
        {
			int result = 0;
			if (obj is ItemModel)
            {
				result = name.CompareTo((obj as ItemModel).name);
			}
			return result;
		}

		public override string ToString()
		{
			return GetType().Name + "(objectId=" + objectId + ", name=" + name + ")";
		}

		public virtual Dictionary<string, object> Pack()
		{
			// Json.NET serializes the runtime object, so the keys are the public field names,
			// including fields a subclass adds.
			return JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(this));
		}
	}
}
