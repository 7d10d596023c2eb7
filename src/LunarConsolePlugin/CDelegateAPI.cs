using System;
using System.Collections.Generic;
using UnityEngine;

namespace LunarConsolePlugin
{
    /// <summary>
    /// CVar changed delegate
    /// </summary>
    public delegate void CVarChangedDelegate(CVar cvar);

    /// <summary>
    /// CVar flags
    /// </summary>
    [Flags]
    public enum CFlags
    {
        /// <summary>
        /// Hidden is 0x02 and NoArchive is 0x04; bit 0x01 is not assigned.
        /// </summary>
        None = 0,

        /// <summary>
        /// Hide cvar in a visual console.
        /// </summary>
        Hidden = 0x01 << 1,

        /// <summary>
        /// Don't save cvar between application launches (PlayerPrefs)
        /// </summary>
        NoArchive = 0x01 << 2
    }

    /// <summary>
    /// CVar
    /// </summary>
    public enum CVarType
    {
        /// <summary>
        /// Kind of value a cvar holds, with implicit values 0 to 3.
        /// </summary>
        Boolean, Integer, Float, String
    }

    /// <summary>
    /// Visual console gestures
    /// </summary>
    public enum Gesture
    {
        /// <summary>
        /// None is 0, the default value.
        /// </summary>
        None,

        SwipeDown
    }

    internal delegate void LunarConsoleNativeMessageCallback(string message);

    internal delegate void LunarConsoleNativeMessageHandler(IDictionary<string, string> data);
}
