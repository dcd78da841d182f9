/*
 * Reference preservation flags, where All, 3, is exactly Objects (1) combined with Arrays (2).
 */
using System;

namespace Newtonsoft.Json
{
	[Flags]
	public enum PreserveReferencesHandling
	{
		None = 0,
		Objects = 1,
		Arrays = 2,
		All = 3
	}
}
