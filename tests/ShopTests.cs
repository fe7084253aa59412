/*
 * Checks the upgrade shop, the paid packs, the video roulette, stage dialogs, the server notice
 * and the debug panel, each on a fresh run started from values saved in PlayerPrefs. StartAt seeds
 * the save from "key=value" lists before Play.Start, and OpenPacks goes on to the fourth
 * collection tab, where the packs are. Results come from texts and button states of active
 * objects, saved levels and report lines; Net takes popped-coin earnings out of the balance so a
 * comparison isolates one purchase or reward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests : Play
{
	private static string Txt(string name) { return Named(name).GetComponent<Text>().text; }

	private static bool On(string name) { return Named(name) != null; }

	/// <summary>
	/// Throws a null reference when no active object has that name, rather than returning false.
	/// </summary>
	private static bool Can(string button) { return Named(button).GetComponent<Button>().interactable; }

	private static int Lv(string id) { return PlayerPrefs.GetInt("statusLv_" + id, 1); }

	private static int Owned() { return Enumerable.Range(1, 24).Sum(id => PlayerPrefs.GetInt("itemHaveNum_" + id, 0)); }

	// Money less the coins popped so far, so only what the purchase under test paid remains.
	private static decimal Net() { return GameMoney.Get() - Find<PopManager>().GetAlreadyPopCoinNum() * Find<StatusManager>().GetLvParam("moneyRate"); }

	private void Preset(string presets)
	{
		// Empty entries are dropped, so "" saves nothing; each value goes through Saved as a
		// string, e.g. "statusLv_attack=997" becomes SetString("statusLv_attack", "997"). An entry
		// without '=' throws.
		foreach (string kv in presets.Split(',', StringSplitOptions.RemoveEmptyEntries)) Saved(kv.Split('=')[0], kv.Split('=')[1]);
	}

	private void StartAt(int stage, int loop, string presets)
	{
		Saved("levelStage", stage);
		Saved("loopCount", loop);
		Preset(presets);
		Start();
	}

	// Stage 13 shows the item button; its stage-start dialogs are answered beforehand.
	private void OpenPacks()
	{
		// tutorial_gacha is saved as answered no (2) and review_android1 as yes (1).
		StartAt(12, 0, "specialDialogResult_tutorial_gacha=2,specialDialogResult_review_android1=1");
		Click("ItemButton");
		Click("Tab4");
	}

	[Fact]
	public void ShopShowsRowsBuysLevelsAndFollowsMoneyWithItsBadge()
	{
		// Money starts at 9, one short of the 10 an attack level costs, so the badge is off; up to
		// 300 frames are stepped until coins bring money to 10, and the badge shows 0.55 s later.
		Saved("gameMoney", "9");
		Saved("statusLv_feverTime", 99);
		Start();
		Assert.False(On("ShopCanPurchaseIcon"));
		for (int f = 0; f < 300 && GameMoney.Get() < 10; f++) Engine.Step();
		Engine.Wait(0.55f);
		Assert.True(On("ShopCanPurchaseIcon"));

		Click("ShopButton");
		Engine.Wait(0.4f);
		Assert.True(Find<ShopManager>().isShopShowing);
		Assert.True(Reported("audio: play bgm shop"));
		Assert.Equal(new[] { "Lv.1", "1→2", "10" }, new[] { Txt("ShopRow_attack_Lv"), Txt("ShopRow_attack_Sub"), Txt("ShopBuy_attack_Price") });
		Assert.Equal(new[] { "Lv.99", "109秒(MAX)", "-" }, new[] { Txt("ShopRow_feverTime_Lv"), Txt("ShopRow_feverTime_Sub"), Txt("ShopBuy_feverTime_Price") });
		Assert.False(Can("ShopBuy_feverTime"));

		PlayerPrefs.SetString("gameMoney", "9"); // spent since the rows were drawn
		Click("ShopBuy_attack");
		// The buy checks the money held now, not the rows drawn earlier: with 9 it fails with the
		// incorrect sound and the level stays 1.
		Assert.True(Reported("audio: se incorrect1 volume 1"));
		Assert.Equal(1, Lv("attack"));

		PlayerPrefs.SetString("gameMoney", "10");
		decimal net = Net();
		Click("ShopBuy_attack");
		Assert.Equal(2, Lv("attack"));
		// Exactly the price of 10 is paid, and the next level costs 40.
		Assert.Equal(net - 10, Net());
		Assert.Equal(new[] { "Lv.2", "2→3", "40" }, new[] { Txt("ShopRow_attack_Lv"), Txt("ShopRow_attack_Sub"), Txt("ShopBuy_attack_Price") });
		Engine.Wait(0.55f);
		Assert.False(On("ShopCanPurchaseIcon"));

		Click("ShopCloseButton");
		Engine.Wait(0.6f);
		Assert.False(On("ShopPanel"));
		Assert.Equal("main", AudioManager.Instance.currentBgm);
		Assert.True(Reported("ad: interstitial shown"));
	}

	[Fact]
	public void PurchasePacksGrantNothingUnpaidAndTheirPackWhenPaid()
	{
		OpenPacks();
		Assert.Equal("1→11", Txt("PurchaseRow0Sub0"));
		for (int i = 0; i < 6; i++) Click("PurchaseButton" + i);
		// Each of the six packs reports an unpaid billing and grants nothing: levels stay 1, no
		// fever, no items.
		Assert.Equal(6, Engine.Reports.Count(r => r.StartsWith("billing: ") && r.EndsWith(" unpaid")));
		Assert.Equal(new[] { 1, 1, 1 }, new[] { Lv("attack"), Lv("moneyRate"), Lv("feverTime") });
		Assert.False(Find<FeverManager>().isFeverMode());
		Assert.Equal(0, Owned());

		Billing.answerPaid = true;
		Click("PurchaseButton0");
		Assert.Equal(11, Lv("attack"));
		Click("PurchaseButton2");
		// Pack 2 fills the fever gauge, and pack 3 gives one item and shows the gacha result.
		Assert.True(Find<FeverManager>().isFeverGaugeMax());
		Click("PurchaseButton3");
		Assert.Equal(1, Owned());
		Assert.True(On("GachaResultCanvas"));
	}

	/// <summary>
	/// "-" marks a pack that cannot be bought. In the first case every status is maxed and item 24
	/// has two copies of stock left, leaving packs 2 and 3; in the second all gacha items are full
	/// but money and fever are at level 1, leaving packs 1, 2 and 5.
	/// </summary>
	[Theory]
	[InlineData(999, 150, 99, 997, "-|-|¥120|¥240|-|-")]
	[InlineData(999, 1, 1, 999, "-|¥120|¥120|-|-|¥360")]
	public void PackCanBeBoughtOnlyWhileItRaisesSomethingOrHasGachaStock(int attack, int money, int fever, int lastGachaItemHave, string prices)
	{
		Preset("statusLv_attack=" + attack + ",statusLv_moneyRate=" + money + ",statusLv_feverTime=" + fever);
		for (int id = 20; id <= 23; id++) Saved("itemHaveNum_" + id, 999);
		Saved("itemHaveNum_24", lastGachaItemHave);
		OpenPacks();
		for (int i = 0; i < 6; i++) {
			Assert.Equal(prices.Split('|')[i], Txt("PurchaseRow" + i + "Price"));
			Assert.Equal(prices.Split('|')[i] != "-", Can("PurchaseButton" + i));
		}
		Assert.Equal("999(MAX)", Txt("PurchaseRow0Sub0"));
	}

	[Fact]
	public void LevelUpsStopAtEachStatusMaxAndShowMax()
	{
		Preset("statusLv_attack=997,statusLv_moneyRate=148,statusLv_feverTime=97");
		OpenPacks();
		// Each preview stops at its max, and fever time reads level + 10 seconds: Lv.97 is 107秒,
		// Lv.99 109秒.
		Assert.Equal(new[] { "997→999", "148倍→150倍", "107秒→109秒" }, new[] { Txt("PurchaseRow5Sub0"), Txt("PurchaseRow5Sub1"), Txt("PurchaseRow5Sub2") });
		Billing.answerPaid = true;
		Click("PurchaseButton5");
		Assert.Equal(new[] { 999, 150, 99 }, new[] { Lv("attack"), Lv("moneyRate"), Lv("feverTime") });
		Assert.Equal("-", Txt("PurchaseRow5Price"));
		Click("ItemPanelCloseButton");
		Click("ShopButton");
		Engine.Wait(0.4f);
		Assert.Equal("boss", AudioManager.Instance.currentBgm);
		Assert.Equal(new[] { "Lv.150", "150倍(MAX)", "-" }, new[] { Txt("ShopRow_moneyRate_Lv"), Txt("ShopRow_moneyRate_Sub"), Txt("ShopBuy_moneyRate_Price") });
		Assert.False(Can("ShopBuy_attack"));
	}

	[Fact]
	public void ShopVideoRouletteRunsThenPaysCoinsTimesRateAndTheArtifact()
	{
		Saved("statusLv_moneyRate", 3);
		// Seed 2 gives the roll this test expects: with moneyRate level 3 the gain is 900 coins
		// plus one item.
		Start(seed: 2);
		Click("ShopButton");
		Assert.Equal("動画を見て300〜9000コインをゲット！", Txt("ShopVideoButtonText"));
		decimal net = Net();
		Click("ShopVideoButton");
		Assert.True(Reported("ad: video shown, watched"));
		Assert.NotNull(Find<VideoRewardCanvas>());
		Assert.Equal(1, PlayerPrefs.GetInt("VIDEO_SHOW_COUNT_SAVE_KEY"));
		Engine.Wait(5f);
		Assert.Null(Find<VideoRewardCanvas>());
		Assert.Equal(net + 900, Net());
		Assert.Equal(1, Owned());
		int item = Enumerable.Range(1, 24).Single(id => PlayerPrefs.GetInt("itemHaveNum_" + id, 0) == 1);
		Assert.StartsWith("900コインを手に入れた！", Txt("TitleText"));
		Assert.Contains(Find<ItemManager>().GetItemMasterData(item).name, Txt("TitleText"));
	}

	/// <summary>
	/// Each row: stage, loop, presets, seconds to wait, dialog id, button pressed, and an active
	/// object or a report line expected after it; e.g. tutorial_houchi shows after 60 s and its no
	/// button leads to the videoAd dialog.
	/// </summary>
	[Theory]
	[InlineData(1, 0, "", 0, "tutorial_shopVideoAd", "yes", "ShopPanel")]
	[InlineData(3, 0, "", 0, "review_android1", "yes", "url: https://example.com/app/review")]
	[InlineData(12, 0, "specialDialogResult_review_android1=1", 0, "tutorial_gacha", "yes", "TabWindow4")]
	[InlineData(0, 1, "", 0, "tutorial_loop", "yes", "TabWindow0")]
	[InlineData(0, 0, "", 60, "tutorial_houchi", "no", "SpecialDialog_videoAd")]
	[InlineData(0, 0, "feverChargeStartTime=0,specialDialogCount_videoAd=1", 11, "videoAd", "yes", "audio: cross-fade bgm fever")]
	public void SpecialDialogShowsAtItsTimingAndItsButtonActs(int stage, int loop, string presets, float wait, string id, string button, string expect)
	{
		StartAt(stage, loop, presets);
		Engine.Wait(wait);
		Assert.True(On("SpecialDialog_" + id));
		int mark = Engine.Reports.Count;
		Click("Dialog_" + button);
		Assert.False(On("SpecialDialog_" + id));
		// Yes saves 1 and no saves 2; the expected value is then tried as an object name and as a
		// report made after the click.
		Assert.Equal(button == "yes" ? 1 : 2, PlayerPrefs.GetInt("specialDialogResult_" + id));
		Engine.Step();
		Assert.True(On(expect) || Engine.Reports.Skip(mark).Contains(expect), expect);
	}

	[Fact]
	public void ShareDialogPaysEachNetworkOnceAndCloseStoresYes()
	{
		StartAt(2, 0, "statusLv_moneyRate=2,specialDialogResult_tutorial_houchi=2,specialDialogCount_share1=2");
		Engine.Wait(60f);
		Assert.True(On("SpecialDialog_share1"));
		decimal net = Net();
		foreach (string b in new[] { "line", "line", "twitter", "twitter" }) Click("Dialog_" + b);
		// Four presses add 400, so a second press on the same network pays nothing.
		Assert.Equal(net + 400, Net());
		Click("Dialog_close");
		Assert.Equal(1, PlayerPrefs.GetInt("specialDialogResult_share1"));
		Assert.False(On("SpecialDialog_share1"));
	}

	/// <summary>
	/// Expected dialog id, "" for none; at stage 6 review_android2 follows only when
	/// review_android1 was answered no.
	/// </summary>
	[Theory]
	[InlineData(1, 0, "specialDialogResult_tutorial_shopVideoAd=2", "")]
	[InlineData(2, 0, "", "")]
	[InlineData(0, 0, "", "")]
	[InlineData(6, 0, "specialDialogResult_review_android1=2", "review_android2")]
	[InlineData(6, 0, "specialDialogResult_review_android1=1", "")]
	public void StageStartDialogFollowsItsConditions(int stage, int loop, string presets, string shown)
	{
		StartAt(stage, loop, presets);
		// Substring(14) drops "SpecialDialog_"; with no dialog active FirstOrDefault gives null,
		// turned into "".
		Assert.Equal(shown, Engine.Objects.Where(go => go.activeInHierarchy && go.name.StartsWith("SpecialDialog_"))
			.Select(go => go.name.Substring(14)).FirstOrDefault() ?? "");
	}

	/// <summary>
	/// Case 1: 11 s at stage 0 counts one videoAd check without showing it; case 2 starts at 1, the
	/// dialog shows and the count is back at 0; case 3, at stage 1, leaves share1 at 2.
	/// </summary>
	[Theory]
	[InlineData(0, "feverChargeStartTime=0", 11, "videoAd", 1)]
	[InlineData(0, "feverChargeStartTime=0,specialDialogCount_videoAd=1", 11, "videoAd", 0)]
	[InlineData(1, "specialDialogResult_tutorial_houchi=2,specialDialogCount_share1=2", 60, "share1", 2)]
	public void PerCountDialogCountsOnlyQualifyingChecks(int stage, string presets, float wait, string id, int count)
	{
		StartAt(stage, 0, presets);
		Engine.Wait(wait);
		Assert.Equal(count, PlayerPrefs.GetInt("specialDialogCount_" + id));
		Assert.Equal(id == "videoAd" && count == 0, On("SpecialDialog_" + id));
	}

	[Fact]
	public void ServerNoticeShowsFirstNotYesAndItsYesOpensTheLink()
	{
		List<string> paths = new List<string>();
		HttpListener http = Serve("[{'id':'a','text':'first','link_url':'https://example.com/a'},{'id':'b','text':'second','link_url':''}]", paths);
		try {
			Saved("stageInitFlag", 1);
			Start();
			Assert.Equal("/notice.json", paths.Single());
			Assert.Equal("first", Txt("NoticeText"));
			Click("Notice_yes");
			Assert.True(Reported("url: https://example.com/a"));
			// Yes saves 1 under the notice id, so the next start skips notice a and shows b.
			Assert.Equal(1, PlayerPrefs.GetInt("specialDialogResult_server_notice_a"));
			Start();
			Assert.Equal("second", Txt("NoticeText"));
		} finally {
			// Stopped in finally, so port 8080 is freed even when an assertion fails.
			http.Stop();
		}
	}

	private static HttpListener Serve(string json, List<string> paths)
	{
		// A background thread answers every request on localhost:8080 with the same body and
		// records each path; once the listener stops, GetContext throws and the catch ends the
		// loop, and the background flag keeps the thread from holding the process open.
		HttpListener http = new HttpListener();
		http.Prefixes.Add("http://localhost:8080/");
		http.Start();
		byte[] body = Encoding.UTF8.GetBytes(json.Replace('\'', '"'));
		new Thread(() => {
			try {
				while (true) {
					HttpListenerContext c = http.GetContext();
					paths.Add(c.Request.Url.AbsolutePath);
					c.Response.KeepAlive = false;
					c.Response.OutputStream.Write(body, 0, body.Length);
					c.Response.Close();
				}
			} catch (Exception) { }
		}) { IsBackground = true }.Start();
		return http;
	}

	[Fact]
	public void DebugPanelDrawsAndActsOnlyInADebugBuild()
	{
		Start();
		Engine.Step();
		Assert.Empty(Engine.GuiLabels);
		Assert.Null(Find<StageDebugManager>());

		Define.DEBUG_MODE = true;
		Preset("statusLv_attack=0,statusLv_moneyRate=2");
		Start();
		decimal net = Net();
		// 100 coins at moneyRate level 2 come to 200.
		Assert.True(Engine.PressGui("Money Get Coin x 100"));
		Assert.Equal(net + 200, Net());
		Assert.True(Engine.PressGui("Set Attack Lv = 0"));
		Assert.Equal(1, Lv("attack"));
		Assert.True(Engine.PressGui("Debug Pruchase MoneyLvUp"));
		// The debug purchase adds 10 money levels, 2 to 12, with no billing report.
		Assert.Equal(12, Lv("moneyRate"));
		Assert.DoesNotContain(Engine.Reports, r => r.StartsWith("billing"));
		Assert.True(Engine.PressGui("Fever Max"));
		Engine.Step();
		Assert.True(Find<FeverManager>().isFeverMode());
		Assert.True(Engine.PressGui("Kill"));
		Assert.Equal(0, Find<HpManager>().GetCurrentHp());

		StageManager old = Find<StageManager>();
		Assert.True(Engine.PressGui("Go Stage 1"));
		// Going to stage 1 reloads the stage scene and saves currentHp as the string "50"; one
		// frame later a new StageManager waits for its start effect.
		Assert.True(Reported("scene: stage"));
		Assert.Equal("50", PlayerPrefs.GetString("currentHp"));
		Engine.Step();
		Assert.NotSame(old, Find<StageManager>());
		Assert.Equal(StageManager.STATE.START_EFFECT_WAITING, Find<StageManager>().state);
	}
}
