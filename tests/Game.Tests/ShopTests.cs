/*
 * Exercises the main menu's item and skin shops, money purchases, the gold store, the gold-gain
 * effect and the daily reward. Balances and item counts are read from PluginMgr, and ownership,
 * selection and flags from DataMgr. Money purchases go through SIS.DBManager: a product the test
 * marks with SetPurchase is granted, and an unmarked one answers with a failure text in a result
 * popup. Menu, NotEnoughGoldPopup and PurchaseResult fetch the menu manager and the popups the
 * shop writes to, and Day finds a daily reward cell by its label. Restarts followed by
 * InitPluginMgr or InitDataMgr prove balances and ownership were saved.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Shops, purchases and the daily reward of the main menu.
public class ShopTests
{
    static MainMenuMgr Menu()
    {
        return GameHost.Find<MainMenuMgr>();
    }

    static GameObject NotEnoughGoldPopup()
    {
        return Menu()._shopPopupPanel.GetComponent<StoreCtrl>()._notEnoughPopup;
    }

    static string PurchaseResult()
    {
        return Menu()._purchaseResultPopupText.GetComponent<Text>().text;
    }

    [Fact]
    public void ItemsAreBoughtOneOrABundleWithGoldAndTooLittleGoldOpensTheNotEnoughPopup()
    {
        GameHost.StartToMainMenu();
        // Item 0 is priced in gold. Index 0 of the Double button buys one item, and index 1 buys a
        // bundle.
        Menu().OpenCheckGoldUsePopup(GoldBuyItemType.InGameItem, 0);
        GameHost.Click("OnClickCheckGoldUseButtonDouble", 0);
        Engine.RunSeconds(1.0f);
        // One item took the whole 100 starting gold.
        Assert.Equal(0, PluginMgr.Instance.GetGoldSum());
        Assert.Equal(1, PluginMgr.Instance.GetItemCountSum(0));

        PluginMgr.Instance.AddGold(500);
        Menu().OpenCheckGoldUsePopup(GoldBuyItemType.InGameItem, 0);
        // With 500 gold the bundle is refused, so the not-enough popup opens and the count stays
        // at 1.
        GameHost.Click("OnClickCheckGoldUseButtonDouble", 1);
        Engine.RunSeconds(1.0f);
        Assert.True(NotEnoughGoldPopup().activeSelf);
        Assert.Equal(1, PluginMgr.Instance.GetItemCountSum(0));
        GameHost.Click("OnClickNotEnoughPopupNo");

        PluginMgr.Instance.AddGold(1000);
        Menu().OpenCheckGoldUsePopup(GoldBuyItemType.InGameItem, 0);
        GameHost.Click("OnClickCheckGoldUseButtonDouble", 1);
        Engine.RunSeconds(1.0f);
        // 1500 gold minus the bundle leaves 500, so the bundle costs 1000. Its ten items on top of
        // the first make 11.
        Assert.Equal(500, PluginMgr.Instance.GetGoldSum());
        Assert.Equal(11, PluginMgr.Instance.GetItemCountSum(0));

        // once the purchase is done, Back works again
        GameHost.Find<DailyRewardPopupCtrl>().OnClickClose();
        Engine.RunSeconds(1.0f);
        Input.SetKeyUp(KeyCode.Escape);
        Engine.RunFrame();
        Assert.True(Menu()._ExitPopup.activeSelf);

        GameHost.Restart(true);
        // InitPluginMgr reloads gold and items from the save after the restart.
        PluginMgr.Instance.InitPluginMgr();
        Assert.Equal(500, PluginMgr.Instance.GetGoldSum());
        Assert.Equal(11, PluginMgr.Instance.GetItemCountSum(0));
    }

    [Fact]
    public void SkinsAreBoughtWithGoldSelectedWhenOwnedAndUnpaidWithMoney()
    {
        GameHost.StartToMainMenu();
        // the moving-speed gauge: three blocks in one colour
        BlockGaugeCtrl gauge = null;
        // The gauge is built in the load callback and handed to the menu before the skin shop
        // opens and fills it.
        GameHost.LoadScene("scMainMenu", () =>
        {
            GameObject gaugeObject = new GameObject("Gauge");
            GameHost.Find<MainMenuMgr>()._skinSpeedGauge_Moving = gaugeObject;
            gauge = gaugeObject.AddComponent<BlockGaugeCtrl>();
            // Three slots and one colour: opening the shop must fill all three blocks with red
            // images for the skin shown.
            gauge._maxSlot = 3;
            gauge._blockColors = new[] { Color.red };
            gauge._block = new GameObject("Block");
            gauge._block.AddComponent<Image>();
        });
        GameHost.Click("OnClickSkinShopButton");
        Assert.Equal(3, gauge.GetComponentsInChildren<Image>().Count(b => b.color.Equals(Color.red)));
        // Right moves to skin 1, sold for gold, and 100 gold is not enough for it.
        GameHost.Click("OnClickSkinRightButton");
        Engine.RunSeconds(1.0f);
        GameHost.Click("OnClickSkinBuyGoldButton");
        Assert.True(NotEnoughGoldPopup().activeSelf);

        PluginMgr.Instance.AddGold(1000);
        GameHost.Click("OnClickSkinBuyGoldButton");
        GameHost.Click("OnClickCheckGoldUseButton");
        Engine.RunSeconds(2.0f);
        // 1100 gold minus the price leaves 600, so skin 1 costs 500. Buying it also selects it.
        Assert.Equal(600, PluginMgr.Instance.GetGoldSum());
        Assert.True(DataMgr.Instance.GetSkinOpen(1));
        Assert.Equal(1, DataMgr.Instance.GetSelectedSkin());

        // Left goes back to skin 0, which is owned, so its button selects it instead of buying.
        GameHost.Click("OnClickSkinLeftButton");
        Engine.RunSeconds(1.0f);
        GameHost.Click("OnClickSkinSelectButton");
        Assert.Equal(0, DataMgr.Instance.GetSelectedSkin());

        // A second Left reaches skin 2, sold for money. Unmarked in SIS.DBManager, the purchase
        // fails and names its product id.
        GameHost.Click("OnClickSkinLeftButton");
        Engine.RunSeconds(1.0f);
        GameHost.Click("OnClickSkinBuyButton");
        Engine.RunSeconds(1.0f);
        Assert.False(DataMgr.Instance.GetSkinOpen(2));
        Assert.Equal("Sniper: purchase failed (skin_2)", PurchaseResult());

        // After the restart skin 1 stays owned and skin 0 stays selected.
        GameHost.Restart(true);
        DataMgr.Instance.InitDataMgr();
        Assert.True(DataMgr.Instance.GetSkinOpen(1));
        Assert.Equal(0, DataMgr.Instance.GetSelectedSkin());
    }

    [Fact]
    public void PurchasesWithMoneyAnswerUnpaidAndGrantNothing()
    {
        GameHost.StartToMainMenu();
        GameHost.Click("OnClickRemoveAdsButton");
        Engine.RunSeconds(1.0f);
        // With no purchase marked, each money product fails with its id in the text and grants
        // nothing.
        Assert.Equal("Remove ads: purchase failed (removeAds)", PurchaseResult());
        Assert.False(DataMgr.Instance.NoAds());

        GameHost.Click("OnClickAllopenSkillButton");
        Engine.RunSeconds(1.0f);
        Assert.Equal("All skills: purchase failed (allopenskill)", PurchaseResult());
        Assert.False(DataMgr.Instance.GetAllSkillOpen());

        GameHost.Click("OnClickAddGoldButton");
        Engine.RunFrame();
        // The first gold pack row fails too, and the store writes that into its own result popup.
        Engine.FindAll<GoldStoreItemCtrl>().First().OnClickBuyButton();
        Engine.RunSeconds(1.0f);
        StoreCtrl store = Menu()._shopPopupPanel.GetComponent<StoreCtrl>();
        Assert.Equal("Pouch of gold: purchase failed (unpaid)", store._resultPopupText.GetComponent<Text>().text);
        // Gold stays at the starting 100.
        Assert.Equal(100, PluginMgr.Instance.GetGoldSum());

        GameHost.Click("OnClickRestorePurchaseButton");
        Engine.RunSeconds(1.0f);
        // Restore with nothing marked reports nothing to restore and leaves ads on.
        Assert.Equal("Nothing to restore", PurchaseResult());
        Assert.False(DataMgr.Instance.NoAds());
    }

    [Fact]
    public void AProductTheTestMarkedBoughtIsGrantedByItsPurchaseAndByRestore()
    {
        GameHost.StartToMainMenu();
        // Skin 2's market id is marked bought, so buying it now completes and opens the skin.
        SIS.DBManager.SetPurchase(DataMgr.Instance.GetSkinMarketID(2));
        GameHost.Click("OnClickSkinShopButton");
        GameHost.Click("OnClickSkinLeftButton");
        Engine.RunSeconds(1.0f);
        GameHost.Click("OnClickSkinBuyButton");
        Engine.RunSeconds(1.0f);
        Assert.Equal("Sniper: purchase complete", PurchaseResult());
        Assert.True(DataMgr.Instance.GetSkinOpen(2));

        SIS.DBManager.SetPurchase(DataMgr.Instance.GetGoldPackID(0));
        GameHost.Click("OnClickAddGoldButton");
        Engine.RunFrame();
        Engine.FindAll<GoldStoreItemCtrl>().First().OnClickBuyButton();
        Engine.RunSeconds(1.0f);
        // Pack 0 adds GetGoldPackGoldCount(0) to the starting 100 gold.
        Assert.Equal(100 + DataMgr.Instance.GetGoldPackGoldCount(0), PluginMgr.Instance.GetGoldSum());

        // A product marked bought is granted by restore alone.
        SIS.DBManager.SetPurchase("removeAds");
        GameHost.Click("OnClickRestorePurchaseButton");
        Assert.True(DataMgr.Instance.NoAds());
    }

    [Fact]
    public void TheGoldStoreShowsAPackACellAndGoldGainedFliesToTheCountingCounter()
    {
        GameHost.StartToMainMenu();
        GameHost.Click("OnClickAddGoldButton");
        Engine.RunSeconds(1.0f);
        GoldStoreItemCtrl[] packs = Engine.FindAll<GoldStoreItemCtrl>().ToArray();
        // Four packs hold 500, 3000, 7000 and 15000 gold, in the order FindAll returns them.
        Assert.Equal(new[] { 500, 3000, 7000, 15000 }, packs.Select(p => p._goldCountObject.GetComponent<MyNumber>().GetNumber()));

        MyNumber counter = Menu()._goldCoinBar.GetComponent<GoldCointUICtrl>()._goldNumber.GetComponent<MyNumber>();
        int landed = 0;
        // The callback counts each gold icon that lands on the counter.
        GameHost.Find<GoldGetEffectCtrl>().AddNoticeFlyGoldEvent(() => landed++);
        PluginMgr.Instance.AddGold(200);
        // Gold is added first, then the effect animates the counter from 100 toward the new 300.
        Menu().CreateGoldAddEffect(200, Menu()._goldCoinBar.GetComponent<RectTransform>());
        Engine.RunSeconds(0.3f);
        // After 0.3 s the counter is part way, at least 100 and not yet 300.
        Assert.InRange(counter.GetNumber(), 100, 299);
        Engine.RunSeconds(3.0f);
        // The 200 gold flies as ten icons, each landing once, and the counter ends on the full
        // 300.
        Assert.Equal(10, landed);
        Assert.Equal(300, counter.GetNumber());
    }

    static DailyRewardItemCtrl Day(int idx)
    {
        // Cells are labelled Day 1, Day 2 and so on, so idx is zero-based.
        return Engine.FindAll<DailyRewardItemCtrl>().First(d => d._dayTextObject.GetComponent<Text>().text == "Day " + (idx + 1));
    }

    [Fact]
    public void TheDailyRewardIsClaimedOnceADayWithAnAdBonusAndANotificationToggle()
    {
        GameHost.StartToMainMenu();
        DataMgr.Instance.SetClearLevelData(0, 3, 20.0f, 0);
        Engine.RunSeconds(1.0f);
        // Today's cell, Day 1, pays 100 gold, so the total goes from 100 to 200.
        Assert.True(Engine.ClickOn(Day(0), "OnClick"));
        Assert.Equal(200, PluginMgr.Instance.GetGoldSum());
        // A claimed cell and tomorrow's cell both refuse the click. Today's index reads -1 once
        // claimed.
        Assert.False(Engine.ClickOn(Day(0), "OnClick"));
        Assert.False(Engine.ClickOn(Day(1), "OnClick"));
        Assert.Equal(-1, PluginMgr.Instance.GetTodayRewardIdx());

        GameHost.Click("OnClickResultPopupCheckButton");
        Engine.RunSeconds(1.0f);
        // The ad bonus adds 50 more, so the total goes from 200 to 250.
        GameHost.Click("OnClickBonusGoldButton");
        Engine.RunSeconds(1.0f);
        Assert.Equal(250, PluginMgr.Instance.GetGoldSum());

        // The first click turns the reminder off and clears the schedule. The second turns it on
        // and schedules one for Day 2.
        GameHost.Click("OnClickRewardNotiSet");
        Assert.False(DataMgr.Instance.GetDailyRewardNoti());
        Assert.Empty(Services.NotificationService.scheduled);
        GameHost.Click("OnClickRewardNotiSet");
        Assert.Equal("Day 2", Services.NotificationService.scheduled.Single().message);

        // the next day brings the next reward
        string state = Path.Combine(Application.persistentDataPath, "DR.dat");
        // Rewrites the second comma-separated field of DR.dat, keeping the first, so the next
        // start counts as a later day.
        File.WriteAllText(state, File.ReadAllText(state).Split(',')[0] + ",20000101");
        GameHost.StartToMainMenu(true);
        // The reward index moves to 1, the second cell.
        Assert.Equal(1, PluginMgr.Instance.GetTodayRewardIdx());
        Engine.RunSeconds(1.0f);
        Assert.True(Engine.ClickOn(Day(1), "OnClick"));
        // Day 2 pays one item 0 instead of gold.
        Assert.Equal(1, PluginMgr.Instance.GetItemCountSum(0));
        GameHost.Click("OnClickRewardNotiSet");
        GameHost.Click("OnClickRewardNotiSet");
        // Toggled off and on again, the single scheduled reminder now names Day 3.
        Assert.Equal("Day 3", Services.NotificationService.scheduled.Single().message);
    }
}
