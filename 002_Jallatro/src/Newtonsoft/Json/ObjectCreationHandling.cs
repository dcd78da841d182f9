/*
 * Object creation options, with Auto at 0, which is also the value of an unset setting.
 */
namespace Newtonsoft.Json
{
	public enum ObjectCreationHandling
	{
		Auto,
		Reuse,
		Replace
	}
}
