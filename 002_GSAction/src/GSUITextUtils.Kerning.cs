using System.Collections.Generic;

public static partial class GSUITextUtils
{
    // The font's kerning pairs are not to be had: with an empty table no pair is adjusted.
    static GSUITextUtils()
    {
        kerningDataRegular = new Dictionary<uint, double>();
    }
}
