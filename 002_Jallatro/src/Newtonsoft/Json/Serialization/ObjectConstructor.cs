/*
 * Generic factory signature that takes any number of arguments and returns an object.
 */
namespace Newtonsoft.Json.Serialization
{
	public delegate object ObjectConstructor<T>(params object[] args);
}
