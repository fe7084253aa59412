/*
 * Builds the stage scene in code. It creates the root objects and managers, fills their public
 * fields with child objects, Text, Image and tween components, and wires buttons to component
 * methods. It also makes prefabs that the managers instantiate or that Engine serves by Resources
 * path. Obj and Prefab decide what is live: an object with no parent, or with a live parent, stays
 * in the scene. Anything made by Prefab, or under a prefab, is passed to Engine.Prefab. Start
 * resets the engine and installs a scene-load hook that calls Load, so each load builds a fresh
 * set of objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using uTools;

/// <summary>
/// The host's part of the stage scene: the objects, Inspector fields, button wiring and prefabs that the
/// Unity editor would hold for it. Build() makes a fresh scene; the engine then runs it.
/// </summary>
public static class StageScene
{
	/// <summary>A fresh run of the game: the stage scene built and started, rebuilt on a "stage" or "scene_manager" load.</summary>
	public static void Start(string dataPath, int seed)
	{
		Engine.Reset(dataPath, seed);
		// Any scene name except "story" rebuilds the stage scene from scratch, so a "stage" or
		// "scene_manager" load both come here; a "story" load changes nothing in this host.
		Engine.LoadScene = scene => {
			if (scene != "story") Load();
		};
		Load();
	}

	public static void Load()
	{
		// Build runs between NewScene and StartScene so every object exists before the scene
		// starts. DamageManager and FeverManager look up other managers with FindObjectOfType in
		// Awake and need them present.
		Engine.NewScene();
		Build();
		Engine.StartScene();
	}

	public static void Build()
	{
		// Resource prefabs are registered before any manager is made, so a script's
		// Resources.Load, such as Dialog's load of "Prefab/ui/Dialog", finds its path.
		RegisterResourcePrefabs();

		GameObject camera = Obj("Main Camera");
		camera.AddComponent<Camera>();
		camera.AddComponent<AspectCamera>();
		Obj("GoogleAnalytics").AddComponent<GoogleAnalytics>();
		Obj("AdManager").AddComponent<AdManager>();
		Obj("LevelManager").AddComponent<LevelManager>();
		Obj("StatusManager").AddComponent<StatusManager>();

		GameObject stage = Obj("Stage");
		DamageManager damageManager = Obj("DamageManager").AddComponent<DamageManager>();
		damageManager.charaObj = Obj("Chara", stage);
		// DamageManager.Start assigns the boss sprite through this SpriteRenderer, so it has to be
		// added here.
		damageManager.charaObj.AddComponent<SpriteRenderer>();
		damageManager.catObj = Obj("Cat", stage);
		LevelDesignManager levelDesignManager = Obj("LevelDesignManager").AddComponent<LevelDesignManager>();
		levelDesignManager.charaNameImage = Obj("CharaName", stage).AddComponent<SpriteRenderer>();

		GameObject hud = Obj("HudCanvas");
		HpManager hpManager = Obj("HpManager").AddComponent<HpManager>();
		hpManager.hpGauge = Obj("HpGauge", hud).AddComponent<Image>();
		hpManager.hpText = TextObj("HpText", hud);
		Obj("FeverManager").AddComponent<FeverManager>().feverGauge = Obj("FeverGauge", hud).AddComponent<Image>();

		ConfigPanelManager config = Obj("ConfigPanelManager").AddComponent<ConfigPanelManager>();
		config.configPanel = Obj("ConfigPanel", hud);
		// The config panel starts 1136 units below its place, the layout height AspectCamera works
		// with. ConfigPanelManager's Toggle on this uTweenPosition slides it between from and to.
		// The item panel and the shop panel use the same offset.
		config.configPanel.AddComponent<uTweenPosition>().to = new Vector3(0f, 0f, 0f);
		config.configPanel.GetComponent<uTweenPosition>().from = new Vector3(0f, -1136f, 0f);
		ButtonObj("ConfigButton", hud, config, c => c.Show());
		ButtonObj("ConfigCloseButton", config.configPanel, config, c => c.Hide());

		ItemPanelManager itemPanel = BuildItemPanel(hud);

		ItemManager itemManager = Obj("ItemManager").AddComponent<ItemManager>();
		itemManager.moveObjPrefab = Prefab("ItemMoveObj");
		itemManager.moveObjPrefab.AddComponent<SpriteRenderer>();
		itemManager.moveObjPrefab.AddComponent<Rigidbody2D>();
		itemManager.moveObjPrefab.AddComponent<CircleCollider2D>().radius = 0.2f;
		itemManager.moveObjPrefab.AddComponent<ItemMoveObj>().hitEffectPrefab = Prefab("HitEffect");
		itemManager.goalPosObj = Obj("ItemGoal", hud);
		// The goal sits at world (-2.6, 5, 0) with a 0.3 radius collider, larger than the 0.2
		// radius on each move object.
		itemManager.goalPosObj.transform.position = new Vector3(-2.6f, 5f, 0f);
		itemManager.goalPosObj.AddComponent<CircleCollider2D>().radius = 0.3f;
		itemManager.attackAddTextContainer = Obj("AttackAddTextContainer", hud);
		itemManager.attackAddTextContainer.AddComponent<uTweenScale>();
		itemManager.attackAddText = TextObj("AttackAddText", itemManager.attackAddTextContainer);

		ItemGachaManager gacha = Obj("ItemGachaManager").AddComponent<ItemGachaManager>();
		gacha.gachaResultCanvas = Obj("GachaResultCanvas");
		gacha.gachaResultCanvas.AddComponent<Canvas>();
		gacha.gachaResultButtonContainer = Obj("GachaResultButtons", gacha.gachaResultCanvas);
		gacha.gachaResultButtonContainer.AddComponent<uTweenScale>();
		// foreach gives each pass its own name variable, so each of the three buttons passes its
		// own string; Gacha_close calls OnButtonClick("close").
		foreach (string name in new[] { "line", "twitter", "close" }) {
			ButtonObj("Gacha_" + name, gacha.gachaResultButtonContainer, gacha, g => g.OnButtonClick(name));
		}

		BuildShop(hud);
		BuildStageManager(hud);

		PopManager popManager = Obj("PopManager").AddComponent<PopManager>();
		// Normal weights sum to 12 and fever weights to 16. Coins go from 6 to 9, balls from 4 to
		// 6 and items drop from 2 to 1.
		popManager.normalPopWeightData = new PopWeightData { coinPopWeight = 6, itemPopWeight = 2, ballPopWeight = 4 };
		popManager.feverPopWeightData = new PopWeightData { coinPopWeight = 9, itemPopWeight = 1, ballPopWeight = 6 };
		popManager.itemPrefab = Prefab("DropItem");
		// DropItem copies carry the tag and layer "item" and an Item component; PrintScreen lists
		// active objects with Item as item positions.
		popManager.itemPrefab.tag = "item";
		popManager.itemPrefab.layer = LayerMask.NameToLayer("item");
		popManager.itemPrefab.AddComponent<SpriteRenderer>();
		popManager.itemPrefab.AddComponent<CircleCollider2D>().radius = 0.4f;
		popManager.itemPrefab.AddComponent<Item>();

		BuildSpecialDialogs();
		Obj("StageDebugManager").AddComponent<StageDebugManager>();
	}

	private static ItemPanelManager BuildItemPanel(GameObject hud)
	{
		ItemPanelManager panel = Obj("ItemPanelManager").AddComponent<ItemPanelManager>();
		panel.itemButton = ButtonObj("ItemButton", hud, panel, p => p.Show(ItemPanelManager.TAB.NONE)).gameObject;
		panel.iconNewImage = Obj("ItemNewIcon", hud);
		panel.itemPanel = Obj("ItemPanel", hud);
		panel.itemPanel.AddComponent<Image>();
		uTweenPosition slide = panel.itemPanel.AddComponent<uTweenPosition>();
		slide.from = new Vector3(0f, -1136f, 0f);
		slide.duration = 0.3f;
		ButtonObj("ItemPanelCloseButton", panel.itemPanel, panel, p => p.Hide());
		ButtonObj("ItemPanelLineButton", panel.itemPanel, panel, p => p.OnShareButtonClick("line"));
		ButtonObj("ItemPanelTwitterButton", panel.itemPanel, panel, p => p.OnShareButtonClick("twitter"));
		panel.compPerText = TextObj("CompPerText", panel.itemPanel);
		panel.attackSumText = TextObj("AttackSumText", panel.itemPanel);
		panel.gachaForceRarityImageObj = Obj("GachaRarity3Mark", panel.itemPanel);
		panel.trueBossButtonParent = Obj("TrueBossButtonParent", panel.itemPanel);
		panel.tabButtonList = new List<GameObject>();
		panel.tabImageList = new List<GameObject>();
		panel.tabScrollWindowList = new List<GameObject>();
		// Five tabs, indexed 0 to 4. Index i in tabButtonList, tabImageList and
		// tabScrollWindowList belongs to the same tab, because all three lists are filled in the
		// same pass.
		for (int i = 0; i < 5; i++) {
			// The copy is needed because a for loop shares one i across passes. Capturing i
			// directly would make every tab button call OnTabButtonClick(5), the value i holds
			// after the loop.
			int tab = i;
			Button tabButton = ButtonObj("Tab" + i, panel.itemPanel, panel, p => p.OnTabButtonClick(tab));
			tabButton.gameObject.AddComponent<uTweenPosition>();
			panel.tabButtonList.Add(tabButton.gameObject);
			GameObject tabImage = Obj("TabImage" + i, tabButton.gameObject);
			tabImage.AddComponent<Image>();
			tabImage.AddComponent<uTweenColor>();
			panel.tabImageList.Add(tabImage);
			GameObject window = Obj("TabWindow" + i, panel.itemPanel);
			// Windows 0 to 3 get a scrollArea child; window 4 gets the purchase rows from
			// BuildPurchasePacks instead.
			if (i < 4) Obj("scrollArea", window);
			panel.tabScrollWindowList.Add(window);
		}
		BuildPurchasePacks(panel.tabScrollWindowList[4]);

		// ItemContainer is a prefab, so every child Obj makes under it is passed to Engine.Prefab
		// as well.
		GameObject cell = Prefab("ItemContainer");
		ItemContainer container = cell.AddComponent<ItemContainer>();
		container.button = cell.AddComponent<Button>();
		container.itemImage = Obj("ItemImage", cell).AddComponent<Image>();
		container.haveNumText = TextObj("HaveNumText", cell);
		container.newImage = Obj("NewImage", cell);
		panel.itemContainerPrefab = cell;

		ItemPanelDetailWindow detail = Obj("ItemDetailWindow", hud).AddComponent<ItemPanelDetailWindow>();
		// The detail and hint windows share one shape: a base with an alpha tween behind a window
		// with alpha and scale tweens. Both are stored on the item panel.
		detail.baseObj = Obj("DetailBase", detail.gameObject);
		detail.baseObj.AddComponent<Image>();
		detail.baseTweenAlpha = detail.baseObj.AddComponent<uTweenAlpha>();
		detail.window = Obj("DetailWindow", detail.gameObject);
		detail.window.AddComponent<Image>();
		detail.winTweenAlpha = detail.window.AddComponent<uTweenAlpha>();
		detail.winTweenScale = detail.window.AddComponent<uTweenScale>();
		detail.noText = TextObj("DetailNoText", detail.window);
		detail.itemImage = Obj("DetailItemImage", detail.window).AddComponent<Image>();
		detail.rarityImage = Obj("DetailRarityImage", detail.window).AddComponent<Image>();
		detail.haveNumText = TextObj("DetailHaveNumText", detail.window);
		detail.titleText = TextObj("DetailTitleText", detail.window);
		detail.descriptionText = TextObj("DetailDescriptionText", detail.window);
		detail.paramText = TextObj("DetailParamText", detail.window);
		detail.paramSumText = TextObj("DetailParamSumText", detail.window);
		// Of these four buttons only url is kept in a field, urlButton; the others are reached
		// only through their listeners.
		foreach (string name in new[] { "close", "line", "twitter", "url" }) {
			Button b = ButtonObj("Detail_" + name, detail.window, detail, d => d.OnButtonClick(name));
			if (name == "url") detail.urlButton = b;
		}
		panel.itemPanelDetailWindow = detail;

		ItemPanelHintWindow hint = Obj("ItemHintWindow", hud).AddComponent<ItemPanelHintWindow>();
		hint.baseObj = Obj("HintBase", hint.gameObject);
		hint.baseObj.AddComponent<Image>();
		hint.baseTweenAlpha = hint.baseObj.AddComponent<uTweenAlpha>();
		hint.window = Obj("HintWindow", hint.gameObject);
		hint.window.AddComponent<Image>();
		hint.winTweenAlpha = hint.window.AddComponent<uTweenAlpha>();
		hint.winTweenScale = hint.window.AddComponent<uTweenScale>();
		hint.hintImage = Obj("HintImage", hint.window).AddComponent<Image>();
		foreach (string name in new[] { "close", "line", "twitter" }) {
			ButtonObj("Hint_" + name, hint.window, hint, h => h.OnButtonClick(name));
		}
		panel.itemPanelHintWindow = hint;
		return panel;
	}

	// The packs of the purchase tab; the debug panel reaches [1] money, [3] gacha 1 and [4] gacha 3 by index.
	private static void BuildPurchasePacks(GameObject window)
	{
		// Row i is made for purchaseItemDataList[i] in the same loop, so the two lists stay
		// index-aligned. Reordering the data changes which row sells which pack, and which pack
		// each index names.
		InAppPurchaseManager iap = Obj("InAppPurchaseManager").AddComponent<InAppPurchaseManager>();
		iap.purchaseItemDataList = new List<PurchaseItemData> {
			new PurchaseItemData { iOSProductId = "pack_attack", attackLvUpNum = 10, priceText = "¥120" },
			new PurchaseItemData { iOSProductId = "pack_money", moneyRateLvUpNum = 10, priceText = "¥120" },
			new PurchaseItemData { iOSProductId = "pack_fever", isFeverMax = true, priceText = "¥120" },
			new PurchaseItemData { iOSProductId = "pack_gacha1", itemGachaTimes = 1, priceText = "¥240" },
			new PurchaseItemData { iOSProductId = "pack_gacha3", itemGachaTimes = 3, priceText = "¥600" },
			new PurchaseItemData { iOSProductId = "pack_all", attackLvUpNum = 5, moneyRateLvUpNum = 5, feverTimeLvUpNum = 5, priceText = "¥360" },
		};
		iap.shopPurchaseItemContainerList = new List<ShopPurchaseItemContainer>();
		for (int i = 0; i < iap.purchaseItemDataList.Count; i++) {
			ShopPurchaseItemContainer row = Obj("PurchaseRow" + i, window).AddComponent<ShopPurchaseItemContainer>();
			row.subTextList = new List<Text>();
			for (int j = 0; j < 3; j++) row.subTextList.Add(TextObj("PurchaseRow" + i + "Sub" + j, row.gameObject));
			row.purchaseButton = ButtonObj("PurchaseButton" + i, row.gameObject, row, r => r.OnButtonClick());
			row.priceText = TextObj("PurchaseRow" + i + "Price", row.gameObject);
			// Each row gets its own LvUpEffect prefab, and the row itself serves as the effect's
			// position object.
			row.lvUpEffectPrefab = Prefab("LvUpEffect");
			row.lvUpEffectPosObj = row.gameObject;
			iap.shopPurchaseItemContainerList.Add(row);
		}
	}

	private static void BuildShop(GameObject hud)
	{
		ShopManager shop = Obj("ShopManager").AddComponent<ShopManager>();
		ButtonObj("ShopButton", hud, shop, s => s.showShop());
		shop.canPurchaseImage = Obj("ShopCanPurchaseIcon", hud);
		shop.shopPanel = Obj("ShopPanel", hud).AddComponent<Image>();
		uTweenPosition slide = shop.shopPanel.gameObject.AddComponent<uTweenPosition>();
		slide.from = new Vector3(0f, -1136f, 0f);
		slide.duration = 0.3f;
		ButtonObj("ShopCloseButton", shop.shopPanel.gameObject, shop, s => s.hideShop());
		shop.itemContainerList = new List<GameObject>();
		// These ids are the keys passed to StatusManager.GetLvParam: "attack" in DamageManager and
		// "feverTime" in FeverManager. Each row keeps its id in statusId.
		foreach (string id in new[] { "attack", "moneyRate", "feverTime" }) {
			ShopItemContainer row = Obj("ShopRow_" + id, shop.shopPanel.gameObject).AddComponent<ShopItemContainer>();
			row.statusId = id;
			row.lvText = TextObj("ShopRow_" + id + "_Lv", row.gameObject);
			row.subText = TextObj("ShopRow_" + id + "_Sub", row.gameObject);
			row.purchaseButton = ButtonObj("ShopBuy_" + id, row.gameObject, row, r => r.OnButtonClick());
			row.purchaseButtonText = TextObj("ShopBuy_" + id + "_Price", row.gameObject);
			row.lvUpEffectPrefab = Prefab("LvUpEffect");
			row.lvUpEffectPosObj = row.gameObject;
			shop.itemContainerList.Add(row.gameObject);
		}
		shop.videoAdButtonObj = ButtonObj("ShopVideoButton", shop.shopPanel.gameObject, shop, s => s.OnVideoAdButtonClick()).gameObject;
		shop.videoAdButtonText = TextObj("ShopVideoButtonText", shop.videoAdButtonObj);

		GameObject roulette = Prefab("VideoRewardCanvas");
		VideoRewardCanvas canvas = roulette.AddComponent<VideoRewardCanvas>();
		canvas.slotTextList = new List<Text>();
		canvas.slotHighlightList = new List<GameObject>();
		// Eight roulette slots, each a text with a highlight object at the same index.
		for (int i = 0; i < 8; i++) {
			canvas.slotTextList.Add(TextObj("RouletteSlot" + i, roulette));
			canvas.slotHighlightList.Add(Obj("RouletteHighlight" + i, roulette));
		}
		canvas.itemImage = Obj("RouletteItemImage", roulette).AddComponent<Image>();
		canvas.itemNameText = TextObj("RouletteItemName", roulette);
		shop.videoRewardCanvasPrefab = roulette;
	}

	private static void BuildStageManager(GameObject hud)
	{
		StageManager stage = Obj("StageManager").AddComponent<StageManager>();
		stage.moneyUiCanvas = Obj("MoneyUiCanvas");
		stage.moneyUiCanvas.AddComponent<Canvas>();
		stage.moneyText = TextObj("MoneyText", stage.moneyUiCanvas).gameObject;
		stage.moneyText.AddComponent<NumTextUpdater>();
		stage.moneyText.AddComponent<GameMoneyText>();
		stage.deadRewardText = TextObj("DeadRewardText", hud);
		stage.deadRewardText.gameObject.AddComponent<NumTextUpdater>();
		// The dead reward text and the stage-clear buttons start inactive. The clear box's scale
		// tween starts from Vector3.zero.
		stage.deadRewardText.gameObject.SetActive(false);
		stage.stageClearButtonBox = Obj("StageClearButtons", hud);
		stage.stageClearButtonBox.AddComponent<uTweenScale>().from = Vector3.zero;
		stage.stageClearButtonBox.SetActive(false);
		stage.stageClearLineButton = Obj("StageClearLineButton", stage.stageClearButtonBox);
		stage.stageClearTwitterButton = Obj("StageClearTwitterButton", stage.stageClearButtonBox);
		stage.stageClearNextButton = Obj("StageClearNextButton", stage.stageClearButtonBox);
		stage.stageClearVideoButton = Obj("StageClearVideoButton", stage.stageClearButtonBox);
		foreach (GameObject b in new[] { stage.stageClearLineButton, stage.stageClearTwitterButton, stage.stageClearNextButton, stage.stageClearVideoButton }) {
			b.AddComponent<Button>();
		}
		stage.tapCoverCanvas = Obj("TapCoverCanvas");
		stage.loopTextContainer = Obj("LoopTextContainer", hud);
		stage.loopText = TextObj("LoopText", stage.loopTextContainer);

		stage.charaPopEffectPrefab = Prefab("CharaPopEffect");
		// AnimationExtensions.IsCanPlayNextAnimaiton compares Animation.time against this 1.5
		// second length, so the length decides when the next animation may start. The lengths
		// given through Animated work the same way.
		stage.charaPopEffectPrefab.AddComponent<Animation>().length = 1.5f;
		Obj("mainChara", stage.charaPopEffectPrefab).AddComponent<SpriteRenderer>();
		stage.displayNamePopEffectPrefab = Prefab("DisplayNamePopEffect");
		stage.displayNamePopEffectPrefab.AddComponent<Animation>().length = 1.5f;
		Obj("displayName", stage.displayNamePopEffectPrefab).AddComponent<SpriteRenderer>();
	}

	// One entry for each id SpecialDialog handles; the first entry whose timing and conditions hold is shown.
	private static void BuildSpecialDialogs()
	{
		SpecialDialogManager manager = Obj("SpecialDialogManager").AddComponent<SpecialDialogManager>();
		GameObject notice = Prefab("ServerNoticeDialog");
		SpecialDialog noticeDialog = notice.AddComponent<SpecialDialog>();
		notice.AddComponent<ServerNoticeSpecialDialog>().noticeText = TextObj("NoticeText", notice);
		ButtonObj("Notice_yes", notice, noticeDialog, d => d.OnButtonClick("yes"));
		ButtonObj("Notice_no", notice, noticeDialog, d => d.OnButtonClick("no"));
		// The server notice prefab has only yes and no buttons, unlike the five buttons each Entry
		// prefab gets.
		manager.serverNoticeSpecialDialogPrefab = notice;

		// Arguments are id, timing, lowest stage and highest stage. Entry("share1", "pop", 2, 99,
		// perCount: 3) gives popMinTiming, stages 2 to 99, dispPerCount 3 and onlyOnce true.
		// "videoAd" is the one entry with onlyOnce false.
		manager.specialDialogMasterList = new List<SpecialDialogMaster> {
			Entry("tutorial_fever", "start", 0, 0),
			Entry("tutorial_shopVideoAd", "start", 1, 1, ads: true),
			Entry("review1", "start", 3, 99, android: false),
			Entry("review2", "start", 6, 99, android: false, after: "review1"),
			Entry("review_android1", "start", 3, 99, ios: false),
			Entry("review_android2", "start", 6, 99, ios: false, after: "review_android1"),
			Entry("tutorial_gacha", "start", 12, 12),
			Entry("tutorial_loop", "start", 0, 9999, loopMin: 1),
			Entry("tutorial_houchi", "pop", 0, 2),
			Entry("share1", "pop", 2, 99, perCount: 3),
			Entry("share2", "pop", 5, 99, loopMin: 1),
			Entry("share3", "fever", 3, 99),
			Entry("videoAd", "fever", 0, 9999, onlyOnce: false, perCount: 2, ads: true),
		};
	}

	private static SpecialDialogMaster Entry(string id, string timing, int stageMin, int stageMax, bool onlyOnce = true,
		bool ios = true, bool android = true, int loopMin = 0, int perCount = 0, bool ads = false, string after = null)
	{
		// Each id gets its own prefab whose text is the id itself, so a shown special dialog
		// prints its id in the screen output.
		GameObject prefab = Prefab("SpecialDialog_" + id);
		SpecialDialog dialog = prefab.AddComponent<SpecialDialog>();
		TextObj("SpecialDialogText", prefab).text = id;
		foreach (string name in new[] { "yes", "no", "line", "twitter", "close" }) {
			ButtonObj("Dialog_" + name, prefab, dialog, d => d.OnButtonClick(name));
		}
		// timing sets exactly one of the three timing flags. A string other than "start", "pop" or
		// "fever" leaves all three false.
		SpecialDialogMaster master = new SpecialDialogMaster {
			id = id, onlyOnce = onlyOnce, ios = ios, android = android, dispDialogPrefab = prefab,
			stageLvMin = stageMin, stageLvMax = stageMax, loopCountMin = loopMin, dispPerCount = perCount,
			reuqireUnityAdsReady = ads, stageStartTiming = timing == "start", popMinTiming = timing == "pop",
			feverEndTiming = timing == "fever", otherSpecialDialogResultList = new List<SpecialDialogResultData>(),
		};
		// after adds the named dialog paired with SELECT_NO; review2 lists review1 that way.
		// Without after, the list stays empty but not null.
		if (after != null) {
			master.otherSpecialDialogResultList.Add(new SpecialDialogResultData { id = after, result = SpecialDialogResult.SELECT_NO });
		}
		return master;
	}

	// The prefabs that the scripts load from Resources by path.
	private static void RegisterResourcePrefabs()
	{
		// TitleText, BodyText and OkButton are the names Dialog.ShowNormalDialog looks up with
		// transform.Find, so renaming one here breaks that lookup.
		GameObject dialog = Prefab("Dialog");
		TextObj("TitleText", dialog);
		TextObj("BodyText", dialog);
		Obj("OkButton", dialog).AddComponent<Button>();
		Engine.Register("Prefab/ui/Dialog", dialog);

		GameObject trueBoss = Prefab("TrueBossButton");
		TrueBossButton trueBossButton = trueBoss.AddComponent<TrueBossButton>();
		trueBossButton.button = trueBoss.AddComponent<Button>();
		trueBossButton.percentText = TextObj("TrueBossPercentText", trueBoss);
		Engine.Register("Prefab/ui/TrueBossButton", trueBoss);

		Engine.Register("Prefab/stage/DeadEffect", Animated("DeadEffect", 1f));
		Engine.Register("Prefab/stage/RewardEffect", Animated("RewardEffect", 1f));

		Engine.Register("Prefab/gacha/blackFilter", Prefab("blackFilter"));
		Engine.Register("Prefab/gacha/Gacha", Animated("Gacha", 2f));
		GameObject result = Prefab("GachaResult");
		Obj("garakuta", result).AddComponent<SpriteRenderer>();
		Obj("gachaEffectFeverLight", result);
		Engine.Register("Prefab/gacha/GachaResult", result);
		// Four paths, GachaRarity1 to GachaRarity4, each a 1.5 second animated prefab.
		for (int rarity = 1; rarity <= 4; rarity++) {
			Engine.Register("Prefab/gacha/GachaRarity" + rarity, Animated("GachaRarity" + rarity, 1.5f));
		}
		GameObject attackText = Prefab("GachaAttackNumTextObj");
		TextObj("AttackNumText", attackText).gameObject.AddComponent<NumTextUpdater>();
		TextObj("NameText", attackText);
		Obj("NewImage", attackText);
		Engine.Register("Prefab/gacha/GachaAttackNumTextObj", attackText);
	}

	private static GameObject Animated(string name, float length)
	{
		GameObject go = Prefab(name);
		go.AddComponent<Animation>().length = length;
		return go;
	}

	/// <summary>
	/// With a parent, the child keeps its local transform, since worldPositionStays is false. If
	/// that parent is a prefab, the child goes to Engine.Prefab too, so a prefab's whole subtree is
	/// handled the same way as its root.
	/// </summary>
	private static GameObject Obj(string name, GameObject parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null) {
			go.transform.SetParent(parent.transform, false);
			if (IsPrefab(parent)) Engine.Prefab(go);
		}
		return go;
	}

	/// <summary>
	/// A new GameObject passed straight to Engine.Prefab; children made later by Obj follow it,
	/// because IsPrefab then finds it missing from Engine.Objects.
	/// </summary>
	private static GameObject Prefab(string name) { return Engine.Prefab(new GameObject(name)); }

	/// <summary>
	/// Anything absent from Engine.Objects counts as a prefab. The test holds only while objects
	/// given to Engine.Prefab leave that list and new live objects appear in it as soon as they are
	/// made.
	/// </summary>
	private static bool IsPrefab(GameObject go) { return !Contains(Engine.Objects, go); }

	/// <summary>
	/// A linear scan with ==, so each Obj call with a parent walks every scene object once.
	/// </summary>
	private static bool Contains(IReadOnlyList<GameObject> list, GameObject go)
	{
		foreach (GameObject g in list) {
			if (g == go) return true;
		}
		return false;
	}

	private static Text TextObj(string name, GameObject parent) { return Obj(name, parent).AddComponent<Text>(); }

	// A button wired in the Inspector: the call follows its target into Instantiate copies.
	private static Button ButtonObj<T>(string name, GameObject parent, T target, Action<T> onClick) where T : UnityEngine.Object
	{
		Button button = Obj(name, parent).AddComponent<Button>();
		button.onClick.AddPersistentListener(target, onClick);
		return button;
	}
}
