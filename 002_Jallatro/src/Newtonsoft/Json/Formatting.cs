/*
 * Output layout choice between None and Indented, with None as the zero default.
 */
namespace Newtonsoft.Json
{
	public enum Formatting
	{
		None,
		Indented
	}
}
