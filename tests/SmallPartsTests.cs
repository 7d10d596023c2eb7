using ArabicSupport;
using LunarConsolePlugin;
using Xunit;

public class SmallPartsTests
{
    [Fact]
    public void ArabicFixerShapesLettersAndReversesTheLine()
    {
        // "salam" written with isolated letters: seen, lam, alef, meem.
        string fixedText = ArabicFixer.Fix("\u0633\u0644\u0627\u0645");
        Assert.NotEqual("\u0633\u0644\u0627\u0645", fixedText);
        foreach (char c in fixedText)
        {
            // Shaped letters come from the presentation forms block.
            Assert.InRange(c, '\uFB50', '\uFEFF');
        }
        // Right to left: the final meem is written first.
        Assert.Contains(fixedText[0], "\uFEE1\uFEE2");
    }

    [Fact]
    public void CVarListAddsFindsAndRemoves()
    {
        var list = new CVarList();
        var a = new CVar("volume");
        var b = new CVar("speed");
        list.Add(a);
        list.Add(b);
        Assert.Same(b, list.Find(b.Id));
        Assert.Same(a, list.Find("volume"));
        Assert.True(list.Remove(a.Id));
        Assert.False(list.Remove(a.Id));
        Assert.Null(list.Find("volume"));
        Assert.Equal(1, list.Count);
    }
}
