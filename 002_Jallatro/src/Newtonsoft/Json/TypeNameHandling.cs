/*
 * Type name flags where All is 3, that is Objects|Arrays, so it leaves out Auto, the separate bit
 * 4.
 */
using System;

namespace Newtonsoft.Json
{
	[Flags]
	public enum TypeNameHandling
	{
		None = 0,
		Objects = 1,
		Arrays = 2,
		Auto = 4,
		All = 3
	}
}
