/*
 * Checks the boundary between the game and its native plugin in three ways. Content is requested
 * through TALNOZOPlugin, polled with GameUtils.LoadObject and read with EBRJson. NextPictures is
 * written with save and read back with load. A texture file and a photo are delivered to a
 * UPJThreadedSprite through Processor.shared. The constructor resets the scene and the data folder
 * before each test.
 */
using System;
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
        // Content is polled: it is ready only after the second update, not after the first.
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
        // The server picture goes in with internal id 0, and the in-app picture with server id 0
        // and an empty type. The round trip must give back exactly these values.
        next.addSpicture(1102, "https://content.invalid/icon/1102.jpg", 0, "inapp");
        next.addIPicture(5, "pictures/5_icon.png");
        var back = new NextPictures();
        back.load(next.save());
        Assert.Equal(("collection", 11, "collection", 11), (back.link_name, back.link_value, back.source_type, back.source_id));
        Assert.Equal(new[] { (0, 1102, "inapp"), (5, 0, "") }, back.icons.ConvertAll(i => (i.internal_id, i.spicture_id, i.type)));
        Assert.Equal("pictures/5_icon.png", back.icons[1].addr);
    }

    [Fact]
    public void FileTextureReachesItsThreadedSpriteAndAFailedLoadHidesIt()
    {
        P.talnozoInitializeApplication();
        UPJThreadedSprite thumb = null;
        Engine.Build(() => thumb = Kit.Picture(null, "thumb", 2, 3));
        Processor.shared.loadSpriteFile(thumb, "pictures/5.png");
        // The file load completes within the call: the sprite is loaded at once, its texture is
        // 128 pixels wide, and it takes the 2 × 3 size given to Kit.Picture.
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
