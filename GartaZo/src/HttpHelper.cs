using System;
using System.Net;
using System.Reflection;

namespace GartaZo
{
    /// <summary>
    /// Provides extra functionality to the HttpWebRequest object that was not provided in .NET 1.1.
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// Filled on the first AddRange call and reused for every later request.
        /// </summary>
        static MethodInfo _addRangeMethodInfo = null;

        private static void GetMethodInfo()
        {
            if (_addRangeMethodInfo == null)
            {
                Type t = typeof(HttpWebRequest);
                // Only non-public instance methods are searched; the first one named AddRange is
                // taken, whatever its parameters.
                MethodInfo[] methods = t.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (MethodInfo method in methods)
                {
                    if (method.Name == "AddRange")
                    {
                        _addRangeMethodInfo = method;
                        return;
                    }
                }
                throw new Exception("HttpWebRequest type is missing the private AddRange method");
            }
        }

        /// <summary>
        /// adds a byte range header to the request
        /// </summary>
        /// <param name="req">the request to add the header to</param>
        /// <param name="from">start byte</param>
        /// <param name="to">end byte</param>
        public static void AddRange(this HttpWebRequest req, long from, long to)
        {
            GetMethodInfo();
            // Both ends are inclusive, so 0 and 499 ask for the first 500 bytes.
            _addRangeMethodInfo.Invoke(req, new object[] { "bytes", from.ToString(), to.ToString() });
        }

        /// <summary>
        /// adds a range header to the request
        /// </summary>
        /// <param name="req">the request header to add the byte range header to</param>
        /// <param name="from">start byte</param>
        public static void AddRange(this HttpWebRequest req, long from)
        {
            GetMethodInfo();
            // An empty end value requests everything from the start byte onward.
            _addRangeMethodInfo.Invoke(req, new object[] { "bytes", from.ToString(), "" });
        }
    }
}
