// Stand-in for the Android main thread that the studio's Java plugins (billing, ads, utils) post
// their replies to Unity from (Android does not run here): a reply posted during one frame reaches
// its object, by UnityPlayer.UnitySendMessage, on a later frame.
using System.Collections.Generic;
using com.unity3d.player;
using UnityEngine;

namespace com.calrorex
{
    public class JavaMainThread : MonoBehaviour
    {
        static JavaMainThread s_thread;
        readonly List<(int frame, string target, string method, string message)> _replies = new List<(int, string, string, string)>();

        public static void Post(string target, string method, string message)
        {
            if (s_thread == null)
            {
                var go = new GameObject("JavaMainThread");
                DontDestroyOnLoad(go);
                s_thread = go.AddComponent<JavaMainThread>();
            }
            s_thread._replies.Add((Time.frameCount, target, method, message));
        }

        void Update()
        {
            var due = _replies.FindAll(r => r.frame < Time.frameCount);
            _replies.RemoveAll(r => r.frame < Time.frameCount);
            foreach (var r in due) UnityPlayer.UnitySendMessage(r.target, r.method, r.message);
        }
    }
}
