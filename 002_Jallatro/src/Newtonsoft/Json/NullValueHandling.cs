/*
 * Null handling choice, with Include at 0, so an unset field of this type reads as Include.
 */
namespace Newtonsoft.Json
{
	public enum NullValueHandling
	{
		Include,
		Ignore
	}
}
