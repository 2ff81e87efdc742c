// Stand-in for the Com.OneSignal push-notification package, which no registry here serves: it
// sends nothing and keeps the tags the app sets, for the host and the tests to read.
using System.Collections.Generic;

namespace Com.OneSignal
{
    public class OneSignal
    {
        public static OneSignal Current { get; } = new OneSignal();

        public Dictionary<string, string> Tags { get; } = new Dictionary<string, string>();

        public void SendTag(string key, string value)
        {
            Tags[key] = value;
        }
    }
}
