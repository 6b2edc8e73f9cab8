// Stand-in for Com.OneSignal (push notifications): not served by NuGet here, and a push service
// is not rebuilt. It keeps the app id and the tags the app sends, and pushes nothing.
using System.Collections.Generic;

namespace Com.OneSignal.Abstractions
{
    public class OneSignalBuilder
    {
        internal OneSignalBuilder() { }

        public void EndInit() { }
    }
}

namespace Com.OneSignal
{
    using Com.OneSignal.Abstractions;

    public class OneSignal
    {
        public static OneSignal Current { get; } = new OneSignal();

        public string AppId { get; private set; }

        public Dictionary<string, string> Tags { get; } = new Dictionary<string, string>();

        public OneSignalBuilder StartInit(string appId)
        {
            AppId = appId;
            return new OneSignalBuilder();
        }

        public void SendTag(string key, string value)
        {
            Tags[key] = value;
        }
    }
}
