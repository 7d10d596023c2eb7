using System.Collections.Generic;

public static partial class GSUITextUtils
{
    // No kerning pairs: each pair of letters keeps its glyphs' own spacing.
    static GSUITextUtils()
    {
        kerningDataRegular = new Dictionary<uint, double>();
    }
}
