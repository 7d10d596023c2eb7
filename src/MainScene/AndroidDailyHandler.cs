using System;
using UnityEngine;

namespace MainScene
{
    /// <summary>
    /// Phone daily screen marker; inited is set once today's header has been built.
    /// </summary>
    public class AndroidDailyHandler : MonoBehaviour
    {
        [NonSerialized] public bool inited;
    }
}
