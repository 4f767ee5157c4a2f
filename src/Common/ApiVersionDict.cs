/*
 * Maps an API method name to the version string sent with its request; an unknown method throws
 * KeyNotFoundException.
 */
using System.Collections.Generic;

namespace Zalvorio.Common
{
    public static class ApiVersionDict
    {
        private static readonly Dictionary<string, string> _apiVersionDict = new Dictionary<string, string>
        {
              {"xd.merchant.auth.login", "1"}
        };
        public static string GetApiVersion(string method)
        {
            return _apiVersionDict[method];
        }
    }
}
