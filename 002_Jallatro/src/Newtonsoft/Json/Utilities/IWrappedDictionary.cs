/*
 * Internal dictionary view that also exposes the dictionary it wraps, as an object.
 */
using System.Collections;

namespace Newtonsoft.Json.Utilities
{
	internal interface IWrappedDictionary : IEnumerable, ICollection, IDictionary
	{
		object UnderlyingDictionary
		{
			get;
		}
	}
}
