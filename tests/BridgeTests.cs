using System;
using System.Collections.Generic;
using Host;
using TALNOZOCore;
using UnityEngine;
using Xunit;
using P = TALNOZOPlugin;

// The native library's stand-in as the game reaches it through TALNOZOPlugin.
public class BridgeTests
{
    public BridgeTests()
    {
        Scenery.Reset();
        TestData.Fresh();
    }

    static EBRJson Load(IntPtr request)
    {
        var lo = new GameUtils.LoadObject();
        lo.load(request);
        lo.update();
        Assert.False(lo.loaded);
        lo.update();
        Assert.True(lo.loaded);
        return new EBRJson(lo.content);
    }

    [Fact]
    public void ContentFileIsPolledThenReadThroughEBRJson()
    {
        var j = Load(P.talnozoContentLoadCollection(11));
        Assert.Equal(11, j["collection_id"].asInt);
        Assert.Equal("Mountains", j["names"]["en"].asString);
        Assert.True(j["pictures"].isArray);
        Assert.Equal(4, j["pictures"].count);
        Assert.Equal(1102, j["pictures"][1]["picture_id"].asInt);
        Assert.True(j["no such key"].empty);
        // A collection the server does not have loads as empty content.
        Assert.True(Load(P.talnozoContentLoadCollection(999)).empty);
    }

    [Fact]
    public void NextPicturesSavedThroughABuiltBufferLoadBack()
    {
        var next = new NextPictures("collection", 11, "collection", 11);
        next.addSpicture(1102, "https://content.invalid/icon/1102.jpg", 0, "inapp");
        next.addIPicture(5, "pictures/5_icon.png");
        var back = new NextPictures();
        back.load(next.save());
        Assert.Equal(("collection", 11, "collection", 11), (back.link_name, back.link_value, back.source_type, back.source_id));
        Assert.Equal(new[] { (0, 1102, "inapp"), (5, 0, "") }, back.icons.ConvertAll(i => (i.internal_id, i.spicture_id, i.type)));
        Assert.Equal("pictures/5_icon.png", back.icons[1].addr);
    }

    [Fact]
    public void SaveBatchIsLoadedBackPieceByPiece()
    {
        int save = P.talnozoSaveCreate(7, 1, (int)GameUtils.GameSize._4x4, 3);
        P.talnozoSaveBegin();
        P.talnozoSaveAdd(2, 0, 1, 1.5f, -2.25f, 90, 0);
        P.talnozoSaveAdd(0, 3, 2, -0.5f, 4f, 0, 1);
        Assert.True(P.talnozoSaveCommit(save, 42.5f, 2, 1));

        var pieces = new List<(int, int, int, double, double, int, int)>();
        float time = 0;
        int preview = 0, border = 0;
        P.talnozoSaveLoad(save, (x, y, g, px, py, r, f) => pieces.Add((x, y, g, px, py, r, f)), ref time, ref preview, ref border);
        Assert.Equal(new[] { (0, 1, 2, 1.5, -2.25, 90, 0), (3, 2, 0, -0.5, 4.0, 0, 1) }, pieces);
        Assert.Equal((42.5f, 2, 1), (time, preview, border));
        int hints = 0, used = 0;
        Assert.Equal(7, P.talnozoSavePicture(save, ref hints, ref used));
        Assert.Equal(3, hints);
    }

    [Fact]
    public void BatchCommittedToAMissingSaveIsDroppedNotCarriedOver()
    {
        int save = P.talnozoSaveCreate(7, 0, (int)GameUtils.GameSize._3x3, 0);
        P.talnozoSaveBegin();
        P.talnozoSaveAdd(1, 0, 0, 0, 0, 0, 0);
        Assert.False(P.talnozoSaveCommit(save + 100, 1, 0, 0));
        Assert.True(P.talnozoSaveCommit(save, 1, 0, 0));
        int pieces = 0;
        float time = -1;
        int preview = -1, border = -1;
        P.talnozoSaveLoad(save, (x, y, g, px, py, r, f) => pieces++, ref time, ref preview, ref border);
        Assert.Equal(0, pieces);
        P.talnozoSaveLoad(save + 100, (x, y, g, px, py, r, f) => pieces++, ref time, ref preview, ref border);
        Assert.Equal((0, 1f), (pieces, time));
    }

    [Fact]
    public void SettingsAndLinksAreKeptInTheDataFolderAndAResetReadClearsALink()
    {
        string first = TestData.Fresh();
        Assert.True(P.talnozoSettingsGetBool("enable_music", true));
        P.talnozoSettingsSetBool("enable_music", false);
        P.talnozoSettingsSetInt("game_size", 5);
        P.talnozoSettingsSetString("background", "wood");
        P.talnozoLinkSet("collection", 11);
        P.talnozoLinkSet("daily", 3);

        TestData.Fresh();
        Assert.Equal(3u, P.talnozoSettingsGetInt("game_size", 3));
        Assert.Equal(0, P.talnozoLinkGet("collection", false));

        // A later run on the first folder finds what was set there.
        TestData.Use(first);
        Assert.False(P.talnozoSettingsGetBool("enable_music", true));
        Assert.Equal(5u, P.talnozoSettingsGetInt("game_size", 3));
        Assert.Equal("wood", P.talnozoSettingsGetString("background", "none"));
        Assert.Equal(11, P.talnozoLinkGet("collection", false));
        Assert.Equal(11, P.talnozoLinkGet("collection", true));
        Assert.Equal(0, P.talnozoLinkGet("collection", false));
        Assert.Equal(3, P.talnozoLinkGet("daily", false));
    }

    [Fact]
    public void FileTextureReachesItsThreadedSpriteAndAFailedLoadHidesIt()
    {
        P.talnozoInitializeApplication();
        UPJThreadedSprite thumb = null;
        Engine.Build(() => thumb = Kit.Picture(null, "thumb", 2, 3));
        Processor.shared.loadSpriteFile(thumb, "pictures/5.png");
        Assert.True(thumb.isLoaded);
        Assert.Equal(128, thumb.sprite.texture.width);
        Assert.Equal(new Vector2(2, 3), thumb.sprite.size);
        Assert.True(thumb.GetComponent<Renderer>().enabled);

        // The photo library gives no permission: the load fails and nothing is drawn.
        Processor.shared.loadPhoto(thumb, "photo-1", false);
        Assert.False(thumb.isLoaded);
        Assert.False(thumb.GetComponent<Renderer>().enabled);
    }
}
