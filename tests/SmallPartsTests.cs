using LunarConsolePlugin;
using UnityEngine;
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

    // The clear button pushes a piece out along the ray from the board's centre, as far as its share of the way.
    [Fact]
    public void ABoxEdgeBelowTheCentreIsTheBottomEdgeOnEitherSide()
    {
        var box0 = new Vector2(-2, -2);
        var box1 = new Vector2(2, 2);
        float lerp;
        Assert.Equal(new Vector2(1, -2), GameUtils.intersectBox(box0, box1, new Vector2(0.5f, -1), out lerp));
        Assert.Equal(0.5f, lerp);
        Assert.Equal(new Vector2(-1, -2), GameUtils.intersectBox(box0, box1, new Vector2(-0.5f, -1), out lerp));
        Assert.Equal(0.5f, lerp);
    }
}
