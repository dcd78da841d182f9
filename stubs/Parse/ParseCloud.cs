// Stand-in for the Parse SDK's ParseCloud: calls a cloud function on the in-process server stand-in.
using System.Collections.Generic;
using System.Threading.Tasks;
using Parse.StandIn;

namespace Parse
{
    public static class ParseCloud
    {
        /// <summary>Runs the function at once; the returned task is already complete (or faulted with a ParseException).</summary>
        public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
        {
            return ParseServer.CallFunction<T>(name, parameters);
        }
    }
}
