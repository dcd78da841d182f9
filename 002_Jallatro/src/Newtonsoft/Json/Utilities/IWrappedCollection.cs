/*
 * Internal non-generic list view that also exposes the collection it wraps, as an object.
 */
using System.Collections;

namespace Newtonsoft.Json.Utilities
{
	internal interface IWrappedCollection : IEnumerable, IList, ICollection
	{
		object UnderlyingCollection
		{
			get;
		}
	}
}
