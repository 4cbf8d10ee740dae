using System;
using System.Net;
using System.Reflection;

namespace TALMEREX
{
    /// <summary>
    /// Helper class which can be used to send web requests which contain a range
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// Cached after the first lookup so reflection over HttpWebRequest runs only once per
        /// process. It stays null until GetMethodInfo succeeds.
        /// </summary>
        static MethodInfo _addRangeMethodInfo = null;

        /// <summary>
        /// Makes sure we have the info on the AddRange method
        /// </summary>
        private static void GetMethodInfo()
        {
            if (_addRangeMethodInfo == null)
            {
                Type t = typeof(HttpWebRequest);
                // The first non-public instance method named AddRange is taken. Calls below pass
                // three string arguments, so the overload found must accept (string, string,
                // string) or Invoke throws.
                MethodInfo[] method = t.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (MethodInfo m in method)
                {
                    if (m.Name == "AddRange")
                    {
                        _addRangeMethodInfo = m;
                        return;
                    }
                }
                // This throws when the framework in use has no private AddRange method. Every
                // AddRange call below then fails.
                throw new Exception("HttpWebRequest type is missing the private AddRange method");
            }
        }

        /// <summary>
        /// Adds a byte range header to the request for a specified range.
        /// </summary>
        /// <param name="req">The request.</param>
        /// <param name="from">Starting byte. Cannot be negative</param>
        /// <param name="to">Ending byte. Must be greater than <paramref name="from"/> unless -1 is used.</param>
        public static void AddRange(this HttpWebRequest req, long from, long to)
        {
            // Resolving the method here means a missing private method surfaces on the first range
            // request, not at type load.
            GetMethodInfo();
            // The bounds are passed as decimal strings. For example, from = 100 and to = 199 asks
            // for the 100 bytes from offset 100 through 199 inclusive.
            _addRangeMethodInfo.Invoke(req, new object[] { "bytes", from.ToString(), to.ToString() });
        }

        /// <summary>
        /// Adds a byte range header to a request for a specified range forcing the server to send a 206 (partial content) response.
        /// </summary>
        /// <param name="req">The request to have the range added.</param>
        /// <param name="from">The first byte position in the range.</param>
        public static void AddRange(this HttpWebRequest req, long from)
        {
            // An empty upper bound leaves the range open-ended. From = 500 asks for everything
            // from byte 500 to the end, which is how a broken download resumes.
            GetMethodInfo();
            //Use rangekind as bytes
            _addRangeMethodInfo.Invoke(req, new object[] { "bytes", from.ToString(), "" });
        }
    }
}
