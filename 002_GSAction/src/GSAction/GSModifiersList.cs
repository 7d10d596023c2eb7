using System;
using UnityEngine;

namespace GSAction
{
    public enum DirectionMask
    {
        X = 1,
        Y = 2,
        Z = 4,
        /// <summary>
        /// Equals 7, with all three axis bits set.
        /// </summary>
        XYZ = X + Y + Z,
    }

    public enum DirectionMode
    {
        Relative,
        Absolute
    }

    /// <summary>
    /// Maps normalized time from 0 to 1 to a modified progress value.
    /// </summary>
    public delegate float Modifier(float time01);

    public delegate void DelegateActionEnded(Action action);

    public delegate void DelegateActionUpdated(Action action);
}
