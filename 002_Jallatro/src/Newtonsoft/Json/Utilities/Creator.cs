/*
 * Internal parameterless factory signature that returns a T.
 */
namespace Newtonsoft.Json.Utilities
{
	internal delegate T Creator<T>();
}
