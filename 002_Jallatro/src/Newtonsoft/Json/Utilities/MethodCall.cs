/*
 * Internal invoker signature that takes a target of type T and variable arguments and returns
 * TResult.
 */
namespace Newtonsoft.Json.Utilities
{
	internal delegate TResult MethodCall<T, TResult>(T target, params object[] args);
}
