// Stand-in for the Adjust attribution SDK (com.adjust.sdk): tracking an event logs its token
// instead of sending it to the Adjust service.
using UnityEngine;

namespace com.adjust.sdk
{
    public class AdjustEvent
    {
        internal readonly string eventToken;

        public AdjustEvent(string eventToken)
        {
            this.eventToken = eventToken;
        }
    }

    public class Adjust
    {
        public static void trackEvent(AdjustEvent adjustEvent)
        {
            Debug.Log("Adjust event: " + adjustEvent.eventToken);
        }
    }
}
