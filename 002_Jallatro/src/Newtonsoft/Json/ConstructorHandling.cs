/*
 * Constructor choice, with Default at 0 and another mode allowing a non-public default
 * constructor.
 */
namespace Newtonsoft.Json
{
	public enum ConstructorHandling
	{
		Default,
		AllowNonPublicDefaultConstructor
	}
}
