/*
 * Internal contract that exposes the metadata class Type an attribute refers to.
 */
using System;

namespace Newtonsoft.Json.Serialization
{
	internal interface IMetadataTypeAttribute
	{
		Type MetadataClassType
		{
			get;
		}
	}
}
