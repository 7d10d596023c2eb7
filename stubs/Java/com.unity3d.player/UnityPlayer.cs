// Stand-in for Unity's Android Java class com.unity3d.player.UnityPlayer (Android does not run here):
// the way Java stand-ins call back into the game.
using UnityEngine;

namespace com.unity3d.player
{
    public class UnityPlayer
    {
        public static void UnitySendMessage(string gameObject, string methodName, string message)
        {
            GameObject target = GameObject.Find(gameObject);
            if (target == null) Debug.LogWarning("UnitySendMessage: object " + gameObject + " not found");
            else target.SendMessage(methodName, message);
        }
    }
}
