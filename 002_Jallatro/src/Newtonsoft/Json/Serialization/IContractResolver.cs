/*
 * Maps a runtime Type to the JsonContract the serializer uses for that type.
 */
using System;

namespace Newtonsoft.Json.Serialization
{
	public interface IContractResolver
	{
		JsonContract ResolveContract(Type type);
	}
}
