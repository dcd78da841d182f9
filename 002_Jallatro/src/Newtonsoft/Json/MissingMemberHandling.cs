/*
 * Handling for input members the target type lacks: Ignore at 0, or Error.
 */
namespace Newtonsoft.Json
{
	public enum MissingMemberHandling
	{
		Ignore,
		Error
	}
}
