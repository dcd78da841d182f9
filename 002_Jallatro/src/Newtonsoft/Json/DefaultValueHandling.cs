/*
 * Flag options in which IgnoreAndPopulate, 3, equals Ignore (1) combined with Populate (2).
 */
using System;

namespace Newtonsoft.Json
{
	[Flags]
	public enum DefaultValueHandling
	{
		Include,
		Ignore,
		Populate,
		IgnoreAndPopulate
	}
}
