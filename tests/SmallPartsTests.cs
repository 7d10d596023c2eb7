using LunarConsolePlugin;
using Xunit;

public class SmallPartsTests
{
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
