/*
 * Marker attribute for fields and properties; it carries no data.
 */
using UnityEngine;
using System;

namespace Jallatro.Serialization
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class InitializeFromJSON : Attribute
	{
		public InitializeFromJSON() { }
	}
}
