/*
 * Reference loop options, with Error at 0, so an unset field reads as Error.
 */
namespace Newtonsoft.Json
{
	public enum ReferenceLoopHandling
	{
		Error,
		Ignore,
		Serialize
	}
}
