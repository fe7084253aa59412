/*
 * Checks the item collection and the gacha by starting the stage scene from seeded PlayerPrefs,
 * pressing buttons and debug-panel entries, then reading saved counts, texts and sprites of active
 * objects and the engine's report lines. StartAt writes stage, loop, answered stage-start dialogs
 * and owned counts before Play.Start, so each test runs on its own save. Draws are read back from
 * analytics reports in draw order and paired by index with the result cards.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ItemTests : Play
{
	const string After = "\n#ガラクタ討伐 https://example.com/app";

	/// <summary>
	/// Owned counts come as id/count pairs, e.g. (1, 3, 20, 1) saves itemHaveNum_1 = 3 and
	/// itemHaveNum_20 = 1; an odd count throws. DEBUG_MODE is set before Start so the run has the
	/// debug panel these tests press.
	/// </summary>
	void StartAt(int stage, int loop, bool debug = false, params int[] owned)
	{
		Define.DEBUG_MODE = debug;
		Saved("levelStage", stage);
		Saved("loopCount", loop);
		foreach (string id in new[] { "tutorial_gacha", "tutorial_loop", "review_android1", "review_android2" }) Saved("specialDialogResult_" + id, 2);
		for (int i = 0; i < owned.Length; i += 2) Saved("itemHaveNum_" + owned[i], owned[i + 1]);
		Start();
	}

	static int Have(int id) { return PlayerPrefs.GetInt("itemHaveNum_" + id, 0); }

	static string TextOf(string name) { return Named(name).GetComponent<Text>().text; }

	static string SpriteOf(string name) { return Named(name).GetComponent<Image>().sprite.name; }

	/// <summary>
	/// First active cell holding the item; null when that item's tab is not the one shown, which
	/// the tab checks rely on.
	/// </summary>
	static ItemContainer Cell(int id)
	{
		return Engine.Objects.Where(go => go.activeInHierarchy).Select(go => go.GetComponent<ItemContainer>()).FirstOrDefault(c => c != null && c.GetItemId() == id);
	}

	/// <summary>
	/// Fires onClick directly, so the button's interactable flag is not consulted, then steps one
	/// frame before anything is read.
	/// </summary>
	static void Tap(int id) { Cell(id).button.onClick.Invoke(); Engine.Step(); }

	// Clicks a share button that takes a screenshot of the given size and checks what is shared with it.
	static void SharedShot(string button, string size, string share)
	{
		Engine.Reports.Clear();
		Click(button);
		string shot = Engine.Reports.Single(r => r.StartsWith("screenshot: "));
		Assert.EndsWith(" " + size, shot);
		// Cuts the path out of "screenshot: <path> <size>": e.g. "screenshot: /tmp/a.png 600x600"
		// has 30 characters, so Substring(12, 30 - 13 - 7) gives the 10 characters "/tmp/a.png".
		string path = shot.Substring(12, shot.Length - 13 - size.Length);
		// The [img] mark in the expected share becomes that path, so the share must carry the very
		// file just shot.
		Assert.Contains("share: " + share.Replace("[img]", path), Engine.Reports);
	}

	static List<int> Drawn()
	{
		// Substring(26) drops "analytics: /Gacha/GetItem/", leaving the id, in the order the draws
		// were reported.
		return Engine.Reports.Where(r => r.StartsWith("analytics: /Gacha/GetItem/")).Select(r => int.Parse(r.Substring(26))).ToList();
	}

	static List<GameObject> Results(string name) { return Engine.Objects.Where(go => go.name == name && go.activeInHierarchy).ToList(); }

	[Fact]
	public void Gacha3FromDebugPanelSavesRevealsSharesAndCloses()
	{
		StartAt(0, 0, true);
		// before stage 12 of the first loop the collection cannot be opened
		Assert.Null(Named("ItemButton"));
		ItemMasterTable table = new ItemMasterTable();
		table.Load();
		Assert.True(Engine.PressGui("GACHA 3"));
		Engine.Wait(9f);
		List<int> ids = Drawn();
		Assert.Equal(3, ids.Count);
		Assert.Equal(3, table.Get(ids[0]).rarity);
		// Nothing was owned before, so each id's saved count equals how often it was drawn; e.g.
		// ids 20, 20, 22 give Have(20) = 2 and Have(22) = 1.
		foreach (int id in ids.Distinct()) Assert.Equal(ids.Count(i => i == id), Have(id));
		Assert.Contains("audio: play bgm gacha", Engine.Reports);
		Assert.Contains("ad: banner hidden", Engine.Reports);
		List<GameObject> texts = Results("GachaAttackNumTextObj");
		Assert.Equal(3, texts.Count);
		for (int i = 0; i < 3; i++) {
			ItemMaster m = table.Get(ids[i]);
			Assert.Equal(m.name, texts[i].transform.Find("NameText").GetComponent<Text>().text);
			Assert.Equal(m.attack_num.ToString(), texts[i].transform.Find("AttackNumText").GetComponent<Text>().text);
			Assert.True(texts[i].transform.Find("NewImage").gameObject.activeSelf);
		}
		Assert.Equal(3, Results("GachaResult").Count);
		Assert.NotNull(Named("GachaResultButtons"));

		// Each card as 『name(★rarity)』 in draw order, then the summed attack; e.g. attacks 10, 5
		// and 5 end in 攻撃力+20！ before the tail.
		string text = "ガチャで" + string.Concat(ids.Select(i => "『" + table.Get(i).name + "(★" + table.Get(i).rarity + ")』"))
			+ "を手に入れた！攻撃力+" + ids.Sum(i => table.Get(i).attack_num) + "！" + After;
		Click("Gacha_line");
		Assert.Contains("share: line " + text, Engine.Reports);
		SharedShot("Gacha_twitter", "640x915", "twitter image [img] " + text);
		Assert.NotNull(Named("GachaResultButtons"));

		Engine.Reports.Clear();
		Click("Gacha_close");
		Engine.Step();
		Assert.Contains("audio: cross-fade bgm main", Engine.Reports);
		Assert.Contains("ad: banner shown", Engine.Reports);
		foreach (string name in new[] { "GachaResult", "GachaAttackNumTextObj", "GachaRarity3", "blackFilter", "GachaResultCanvas" }) {
			Assert.Empty(Results(name));
		}
	}

	[Fact]
	public void ItemPanelShowsTabsTextsSharesHidesAndOpensTrueBoss()
	{
		Saved("itemNewState_1", 1);
		// Loop 1 shows the collection button even at stage 0; owned pairs are item 1 ×3, item 20
		// ×1 and item 22 ×1, with item 1 saved as new above.
		StartAt(0, 1, true, 1, 3, 20, 1, 22, 1);
		Assert.Null(Named("ItemPanel"));
		Click("ItemButton");
		ItemPanelManager panel = Find<ItemPanelManager>();
		Assert.True(panel.isShowing);
		Assert.Equal(new[] { 1, 2, 3, 20 }, Engine.Objects.Select(go => go.GetComponent<ItemContainer>()).Where(c => c != null && c.gameObject.activeInHierarchy).Select(c => c.GetItemId()));
		Assert.Equal("×3", Cell(1).haveNumText.text);
		Assert.True(Cell(1).newImage.activeSelf && Cell(1).itemImage.gameObject.activeSelf);
		Assert.Equal("×0", Cell(2).haveNumText.text);
		Assert.False(Cell(2).newImage.activeSelf || Cell(2).itemImage.gameObject.activeSelf);
		// Three different items of 24 are owned (1, 20 and 22): 3 / 24 = 12.5%, and the true boss
		// percentage reads the same.
		Assert.Equal("12.5%", TextOf("CompPerText"));
		Assert.Equal("26", TextOf("AttackSumText"));
		Assert.Equal("12.5%", TextOf("TrueBossPercentText"));
		Assert.False(Engine.Click("TrueBossButton"));

		Click("Tab2");
		Assert.Null(Cell(1));
		Assert.Equal(new[] { 8, 13, 16, 17, 22, 23 }, Engine.Objects.Select(go => go.GetComponent<ItemContainer>()).Where(c => c != null && c.gameObject.activeInHierarchy).Select(c => c.GetItemId()));
		Assert.Equal("×1", Cell(22).haveNumText.text);
		Click("Tab4");
		Assert.Null(Cell(22));
		Assert.Equal("¥600", TextOf("PurchaseRow4Price"));

		string text = "ガラクタの合計攻撃力は+26！コンプリート率は12.5%！" + After;
		Click("ItemPanelLineButton");
		Assert.Contains("share: line " + text, Engine.Reports);
		SharedShot("ItemPanelTwitterButton", "640x1136", "twitter image [img] " + text);

		Click("ItemPanelCloseButton");
		Assert.False(panel.isShowing);
		Engine.Wait(0.6f);
		Assert.Contains("audio: se menu1 volume 1", Engine.Reports);
		Assert.Contains("ad: interstitial shown", Engine.Reports);
		Assert.Null(Named("ItemPanel"));

		Assert.True(Engine.PressGui("All Item Get"));
		Click("ItemButton");
		Assert.Equal("100.0%", TextOf("TrueBossPercentText"));
		Click("TrueBossButton");
		Assert.Equal(9999, PlayerPrefs.GetInt("levelStage", 0));
		Assert.Contains("scene: scene_manager", Engine.Reports);

		// After the reload the true boss button is gone; Kill with the panel open closes it
		// without the menu sound and leaves the panel object in the scene.
		Engine.Wait(3f);
		Assert.Null(Named("TrueBossButton"));
		Click("ItemButton");
		Engine.Reports.Clear();
		Assert.True(Engine.PressGui("Kill"));
		Engine.Wait(0.6f);
		Assert.False(Find<ItemPanelManager>().isShowing);
		Assert.DoesNotContain("audio: se menu1 volume 1", Engine.Reports);
		Assert.NotNull(Named("ItemPanel"));
	}

	[Fact]
	public void DetailWindowShowsOwnedItemClearsNewSharesAndOpensUrl()
	{
		Saved("itemNewState_24", 1);
		StartAt(12, 0, false, 24, 2, 1, 1);
		Click("ItemButton");
		Click("Tab3");
		Assert.True(Cell(24).newImage.activeSelf);
		Tap(24);
		Assert.NotNull(Named("DetailWindow"));
		Assert.Equal("Sprite/item/item24", SpriteOf("DetailItemImage"));
		Assert.Equal("Sprite/ui/garakutaRarity4", SpriteOf("DetailRarityImage"));
		Assert.Equal("No.24", TextOf("DetailNoText"));
		Assert.Equal("黄金のガラクタ", TextOf("DetailTitleText"));
		Assert.Equal("2", TextOf("DetailHaveNumText"));
		string description = "ガラクタの中のガラクタ。\nまぶしくて直視できない。";
		Assert.Equal(description, TextOf("DetailDescriptionText"));
		Assert.Equal("+50", TextOf("DetailParamText"));
		Assert.Equal("合計 +100", TextOf("DetailParamSumText"));
		Assert.Equal(0, PlayerPrefs.GetInt("itemNewState_24", 1));
		Assert.Null(Named("ItemNewIcon"));

		string text = "ガラクタ「黄金のガラクタ」を手に入れた！\n" + description + After;
		SharedShot("Detail_line", "640x1136", "line image [img] " + text);
		SharedShot("Detail_twitter", "600x600", "twitter image [img] " + text);
		Click("Detail_url");
		Assert.Contains("url: https://example.com/android/golden", Engine.Reports);

		Click("Detail_close");
		Engine.Wait(0.2f);
		Assert.Null(Named("DetailWindow"));
		Click("Tab0");
		Tap(1);
		Assert.Equal("No.1", TextOf("DetailNoText"));
		Assert.Null(Named("Detail_url"));
	}

	[Fact]
	public void HintWindowShowsHintOfUnownedItemAndShares()
	{
		StartAt(12, 0);
		Click("ItemButton");
		Click("Tab3");
		Tap(18);
		Assert.NotNull(Named("HintWindow"));
		Assert.Null(Named("DetailWindow"));
		Assert.Equal("Sprite/itemHint/hint18", SpriteOf("HintImage"));
		string text = "このシルエットのガラクタは何だろう？" + After;
		SharedShot("Hint_line", "640x1136", "line image [img] " + text);
		SharedShot("Hint_twitter", "600x600", "twitter image [img] " + text);

		Click("Hint_close");
		Engine.Wait(0.2f);
		Assert.Null(Named("HintWindow"));
		Engine.Reports.Clear();
		Tap(24);
		Assert.Null(Named("HintWindow"));
		Assert.Null(Named("DetailWindow"));
		Assert.DoesNotContain("audio: se cursor7 volume 1", Engine.Reports);
	}

	// Gacha items (20-24) listed are saved at the 999 cap; the rest keep their full stock.
	static int[] Full(string ids, params int[] more)
	{
		// e.g. Full("20,22", 23, 5) gives {20, 999, 22, 999, 23, 5}; an empty list splits into one
		// empty token, which is dropped, leaving only the extra pairs.
		return ids.Split(',').Where(t => t != "").SelectMany(t => new[] { int.Parse(t), 999 }).Concat(more).ToArray();
	}

	/// <summary>
	/// Rows give the items saved full, the rarity asked for and the ids expected; with every gacha
	/// item full, 0 comes back.
	/// </summary>
	[Theory]
	[InlineData("", 3, "22,23")]
	[InlineData("22", 3, "23")]
	[InlineData("20,22,23", 0, "21,24")]
	[InlineData("20,21,22,23,24", 0, "0")]
	public void GachaPopItemIdKeepsForcedRarityAndStock(string full, int rarity, string expected)
	{
		StartAt(0, 0, false, Full(full));
		ItemManager items = Find<ItemManager>();
		IEnumerable<int> drawn = Enumerable.Range(0, 200).Select(i => items.GetGachaPopItemId(rarity)).Distinct().OrderBy(i => i);
		Assert.Equal(expected, string.Join(",", drawn));
	}

	[Fact]
	public void Rarity3MarkFollowsForcedRarityStockAcrossStageLoads()
	{
		// Item 22 is full and 23 has one copy left, the last rarity-3 stock, so the mark shows
		// until GACHA 3 takes 23 to 999, and stays hidden after a stage load.
		StartAt(0, 1, true, Full("22", 23, 998));
		Click("ItemButton");
		Assert.NotNull(Named("GachaRarity3Mark"));
		Assert.True(Engine.PressGui("GACHA 3"));
		Assert.Equal(999, Have(23));
		Assert.Null(Named("GachaRarity3Mark"));
		Assert.True(Engine.PressGui("Go Stage 1"));
		Engine.Wait(3f);
		Click("ItemButton");
		Assert.Null(Named("GachaRarity3Mark"));
	}

	[Theory]
	[InlineData(999, 997, 3, false)]
	[InlineData(999, 996, 3, true)]
	[InlineData(1005, 996, 3, true)]
	public void GachaRunsOnlyWithEnoughStockLeft(int have20, int have22, int times, bool can)
	{
		// With 21, 23 and 24 full, the cases count stock as 999 minus owned, floored at 0: 0 + 2
		// is below 3 and the gacha is refused, 0 + 3 runs, and 1005 owned adds nothing.
		StartAt(0, 0, true, Full("21,23,24", 20, have20, 22, have22));
		Assert.True(Engine.PressGui("GACHA " + times));
		Assert.Equal(can, Named("GachaResultCanvas") != null);
		Assert.Equal(can ? times : 0, Drawn().Count);
		Assert.Equal(!can, Engine.Objects.Any(go => go.name == "TitleText" && go.GetComponent<Text>().text == "ガチャ不可"));
	}

	[Theory]
	[InlineData(999, 999, 0)]
	[InlineData(999, 999, 1)]
	[InlineData(0, 999, 999)]
	[InlineData(999, 998, 0)]
	public void GachaMarksNewOnlyFirstCopiesOfAnItem(int have20, int have22, int have23)
	{
		int[] before = { have20, 999, have22, have23, 999 };
		StartAt(0, 0, true, 20, have20, 21, 999, 22, have22, 23, have23, 24, 999);
		Assert.True(Engine.PressGui("GACHA 3"));
		Engine.Wait(9f);
		List<int> ids = Drawn();
		List<GameObject> texts = Results("GachaAttackNumTextObj");
		for (int i = 0; i < 3; i++) {
			// A card shows new exactly when its item was owned 0 times before, so with have20 = 0
			// and the rest full all three cards are item 20 and all are new.
			Assert.Equal(before[ids[i] - 20] == 0, texts[i].transform.Find("NewImage").gameObject.activeSelf);
			Assert.Equal(before[ids[i] - 20] + ids.Count(id => id == ids[i]), Have(ids[i]));
		}
	}
}
