// Stand-in for the ad network behind the studio's ads plugin (there is no network here): it has no
// ads to give. Every request ends "no fill", nothing is ever ready, and a show finds nothing.
using UnityEngine;

namespace Services
{
    public static class AdNetwork
    {
        // format: "banner", "interstitial" or "rewarded".
        public static void Request(string format, string placement) =>
            Debug.Log("AdNetwork: " + format + " (" + placement + "): no fill");

        public static bool IsReady(string format) => false;

        public static bool Show(string format, string placement)
        {
            Request(format, placement);
            return false;
        }
    }
}
