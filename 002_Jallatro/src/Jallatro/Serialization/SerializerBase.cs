using UnityEngine;
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Jallatro.Serialization
{
	/// <summary>
	/// Base for all serializables snapshots. Contains no JSON deserialization code.
	/// </summary>
	[Serializable]
	public class SerializerBase : ISerializable
    {
        public SerializerBase() { }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {

        }

        public string ToJSON()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
