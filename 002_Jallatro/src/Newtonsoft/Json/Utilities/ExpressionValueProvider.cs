/*
 * Parameterless delegate D1 that returns an object.
 */
namespace Newtonsoft.Json.Utilities
{
	public delegate object D1();
}
