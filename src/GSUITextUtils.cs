/*
 * Looks up a per-pair kerning factor in a shared table and scales it by the given advance.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public static partial class GSUITextUtils
{
    private static Dictionary<uint, double> kerningDataRegular = null;
    public static float kerning(char cl, char cr, int radvance)
    {
        double kerning;
        // Key packs the left char into the high 16 bits and the right into the low bits, e.g.
        // 'A','V' gives 0x00410056.
        if (kerningDataRegular.TryGetValue((uint)((cl << 16) | cr), out kerning))
        {
            return (float)(radvance * kerning);
        }

        // Pairs missing from the table get no adjustment.
        return 0;
    }
}
