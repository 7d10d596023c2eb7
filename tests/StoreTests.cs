using System;
using System.Collections.Generic;
using System.Linq;
using CalroRex.EasyStore.Demo;
using com.calrorex.billing.unity;
using Host;
using UnityEngine;
using Xunit;

// Purchases, remove-ads and rewarded ads as the program joins them: the store the game asks for, the ads
// manager kept from the first scene, the billing and ad network stand-ins (unpaid, no fill).
public class StoreTests : IDisposable
{
    const string Collection = "puzzles_collection_11";
    readonly List<string> _events = new List<string>();

    public StoreTests()
    {
        TestData.Fresh();
        Engine.Reset();
    }

    // The game's remove-ads flag is static and read once per process: put it back for the other tests.
    public void Dispose()
    {
        if (AdsManagerOld.adsRemoved) AdsManagerOld.adsRemoved = false;
    }


    // The first scene (it keeps the ads manager), then the store as the main menu first asks for it.
    PuzzlesStore Store()
    {
        Player.Start(Program.FirstScene);
        var store = PuzzlesStore.Instance;
        store.PurchaseBegan += p => _events.Add("began " + p.StoreId);
        store.PurchaseFailed += e => _events.Add("failed");
        store.PurchaseComplete += l => _events.Add("complete " + string.Join(",", l.Select(p => p.StoreId)));
        Player.Frames(2);
        return store;
    }

    [Fact]
    public void UnpaidPurchaseBeginsThenFailsAndRecordsNothing()
    {
        var store = Store();
        store.BuyProduct(Collection);
        Assert.Equal(new[] { "began " + Collection }, _events);
        Player.Frames(3);
        Assert.Equal(new[] { "began " + Collection, "failed" }, _events);
        Assert.False(store.IsIapPurchased(Collection));
        Assert.False(new PuzzlesIapsSqlite(PuzzlesIapsSqlite.DB_NAME).IsPurchased(Collection));
        Assert.False(TALNOZOPlugin.IsIapPurchased(Collection));
    }

    [Fact]
    public void ApprovedPurchaseIsKeptInSqliteAndOwned()
    {
        var store = Store();
        BillingPlugin.ApproveNextPurchase();
        store.BuyProduct(Collection);
        Player.Frames(3);
        Assert.Equal(new[] { "began " + Collection, "complete " + Collection }, _events);
        Assert.True(store.IsIapPurchased(Collection));
        Assert.True(new PuzzlesIapsSqlite(PuzzlesIapsSqlite.DB_NAME).IsPurchased(Collection));
        Assert.True(TALNOZOPlugin.IsIapPurchased(Collection));
    }

    [Fact]
    public void RemoveAdsPurchaseSwitchesAdsOff()
    {
        var store = Store();
        Action ads = () =>
        {
            AdsManagerOld.shared.bannerShow(true, false, null, null);
            AdsManagerOld.shared.placementShow("game_end", AdsManagerOld.PlacementInterstitial);
            AdsManagerOld.shared.rewardedCache();
        };
        Assert.Equal(3, TestData.Logged(ads).Split('\n').Count(l => l.Contains("AdNetwork")));
        BillingPlugin.ApproveNextPurchase();
        store.BuyProduct(PuzzlesStore.REMOVE_ADS);
        Player.Frames(3);
        Assert.True(store.IsIapPurchased(PuzzlesStore.REMOVE_ADS));
        Assert.True(AdsManagerOld.adsRemoved);
        Assert.True(TALNOZOPlugin.talnozoSettingsGetBool("ads_removed", false));
        Assert.DoesNotContain("AdNetwork", TestData.Logged(ads));
    }

    // GameScreen.Processor: with no hints left it asks for a rewarded ad and polls it; the hint badge turns
    // "Ad" only when one is ready, so under no fill it stays "0". (Tapping it then: GameSceneTests.)
    [Fact]
    public void WithNoHintsLeftTheHintBadgeStaysZeroUnderNoFill()
    {
        TALNOZOPlugin.talnozoSettingsSetInt("hints_count", 0);
        string log = TestData.Logged(() => { GameSceneTests.Play(3); Player.Frames(120); });
        Assert.Contains("AdNetwork: rewarded", log);
        var badge = UnityEngine.Object.FindObjectsOfType<GSUIText>().First(t => t.name == "hintCounter");
        Assert.Equal("0", badge.text);
    }

    [Fact]
    public void SampleScreenButtonsWorkAgainstTheBilling()
    {
        Player.Start("EasyStoreDemo");
        var demo = UnityEngine.Object.FindObjectOfType<EasyStoreDemo>();
        Assert.True(Screens.TapNamed("LoadProducts"));
        Assert.True(Screens.TapNamed("ConsumButton"));
        Assert.True(Screens.TapNamed("NonConsumButton"));
        Player.Frames(5);
        Assert.Contains("Inited: True\r\nProductsLoaded: False\r\nCoins: 0\r\n NoAds: False", demo.StatusText.text);
        Assert.Contains("buy coins_100", demo.LogText.text);
        Assert.Contains("buy no_ads", demo.LogText.text);
        BillingPlugin.ApproveNextPurchase();
        Assert.True(Screens.TapNamed("ConsumButton"));
        Player.Frames(5);
        Assert.Contains("Coins: 100", demo.StatusText.text);
    }
}
