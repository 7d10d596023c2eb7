/*
 * Direction bits for actions, where XY is 3 and XYZ is 7, plus a relative or absolute mode.
 */
using System;
using UnityEngine;

namespace GSAction
{
    public enum DirectionMask
    {
        X = 1,
        Y = 2,
        Z = 4,
        XY = X + Y,
        XYZ = X + Y + Z,
    }

    public enum DirectionMode
    {
        Relative,
        Absolute
    }
}
