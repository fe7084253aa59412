/*
 * Exercises the stage scene end to end: item and stage master tables, drop pools, idle pops,
 * fever, clearing, pause notifications and number formatting. Most tests seed saved values, start
 * the scene, advance the engine clock with Step or Wait, then check managers, UI texts and
 * reported side effects. The helpers re-read managers and objects on each call, sample the drop
 * pick to tell whether an item is currently in the pool, and mirror the clock-bound item
 * conditions so assertions hold whatever the real time is when the tests run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StageTests : Play
{
	private static StageManager Stage { get { return Find<StageManager>(); } }

	/// <summary>
	/// Read afresh on every access, so comparisons inside StepUntil see the HP after each step.
	/// </summary>
	private static decimal Hp { get { return Find<HpManager>().GetCurrentHp(); } }

	/// <summary>
	/// First throws if no object has the name, which fails the test instead of returning a null
	/// Text.
	/// </summary>
	private static Text TextOf(string name) { return Engine.Objects.First(go => go.name == name).GetComponent<Text>(); }

	private static string S(string key) { return StringManager.Instance.Get(key); }

	private static int[] Ids(IEnumerable<ItemMaster> list) { return list.Select(i => i.id).ToArray(); }

	/// <summary>
	/// Gathers every engine object that carries an Item component; objects without one give null
	/// and are filtered out.
	/// </summary>
	private static Item[] Dropped() { return Engine.Objects.Select(go => go.GetComponent<Item>()).Where(i => i != null).ToArray(); }

	/// <summary>
	/// The limit is on engine time, not wall time, so a stalled condition fails after the simulated
	/// seconds rather than hanging.
	/// </summary>
	private static void StepUntil(Func<bool> done, float seconds = 120f)
	{
		float end = Engine.time + seconds;
		// The condition is checked before any step, so a condition that already holds costs no
		// step at all.
		while (!done()) {
			Assert.True(Engine.time < end, "timed out");
			Engine.Step();
		}
	}

	// Whether the pick can give the item now (400 picks; the smallest share in a pool is above 1/30).
	private static bool Drops(int id)
	{
		ItemManager items = Find<ItemManager>();
		// With a share of at least 1/30, missing the item in all 400 picks has a chance of about
		// (29/30)^400, roughly 1.3 in a million.
		for (int i = 0; i < 400; i++) {
			if (items.GetPopItemId() == id) return true;
		}
		return false;
	}

	// The clock-bound conditions of items 14, 15, 18 and 19 as the master data and ItemManager state them.
	private static bool HoldsNow(int id, bool fever)
	{
		// Read once so the day and hour checks all refer to the same instant.
		DateTime now = DateTime.Now;
		bool saturday = now.DayOfWeek == DayOfWeek.Saturday;
		switch (id) {
		case 14: return now.Hour == 12;
		case 15: return saturday;
		case 18: return fever && saturday && now.Hour == 21;
		// DayOfWeek runs from Sunday (0) to Saturday (6), so Monday through Friday is a contiguous
		// range; this branch covers item 19, between 12:45 and 12:59 on weekdays.
		default: return now.DayOfWeek >= DayOfWeek.Monday && now.DayOfWeek <= DayOfWeek.Friday && now.Hour == 12 && now.Minute >= 45;
		}
	}

	[Fact]
	public void MasterTablesLoadTheirRows()
	{
		ItemMasterTable items = new ItemMasterTable();
		items.Load();
		StageMasterTable stages = new StageMasterTable();
		stages.Load();
		Assert.Equal(24, items.All.Count);
		Assert.Equal("古い鍵", items.Get(4).name);
		Assert.Equal(6m, items.Get(4).attack_num);
		Assert.Same(items.All[0], items.Get(0));
		Assert.Equal(24, items.GetMaxItemId());
		Assert.Equal(new[] { 1, 2, 3 }, Ids(items.GetStageNormalAvailableDataList(3, 0)));
		// Range(6, 14) is ids 6 to 19 and Range(20, 5) is ids 20 to 24.
		Assert.Equal(Enumerable.Range(6, 14), Ids(items.GetStageSpecialAvailableDataList(3, 0)));
		Assert.Equal(Enumerable.Range(20, 5), Ids(items.GetGachaAvailableDataList()));
		Assert.Equal(14, stages.All.Count);
		Assert.Equal(6000m, stages.Get(6).hp);
		Assert.Equal("boss", stages.Get(6).bgm);
		// An id with no stage row (42) is expected to fall back to the first row, while 9999 has
		// its own row with an empty reward effect.
		Assert.Same(stages.All[0], stages.Get(42));
		Assert.Equal(string.Empty, stages.Get(9999).reward_animation_prefab);
	}

	/// <summary>
	/// From loop 1 on, every normal item is in the pool whatever the stage; stage 14 on loop 0 has
	/// no items at all.
	/// </summary>
	[Theory]
	[InlineData(1, 0, "1,2", 14)]
	[InlineData(7, 0, "1,3,4", 14)]
	[InlineData(8, 0, "1,3,4", 14)]
	[InlineData(13, 0, "1,4", 14)]
	[InlineData(14, 0, "", 0)]
	[InlineData(8, 1, "1,2,3,4,5", 14)]
	[InlineData(10000, 2, "1,2,3,4,5", 14)]
	public void StageItemListsFollowStageRangeAndLoop(int stage, int loop, string normal, int specials)
	{
		ItemMasterTable items = new ItemMasterTable();
		items.Load();
		Assert.Equal(normal, string.Join(",", Ids(items.GetStageNormalAvailableDataList(stage, loop))));
		List<ItemMaster> special = items.GetStageSpecialAvailableDataList(stage, loop);
		Assert.Equal(specials, special.Count);
		Assert.All(special, i => Assert.NotEqual(string.Empty, i.pop_condition_type));
	}

	[Fact]
	public void FreshEntryPlaysTheIntroAndAReloadKeepsTheHpSavedOnItsStage()
	{
		// No currentHpStage is seeded, so the saved HP of 5 is not taken and the entry counts as
		// fresh.
		Saved("levelStage", 2);
		Saved("loopCount", 1);
		Saved("currentHp", "5");
		StageScene.Start(dataPath, 1);
		Engine.Wait(1.2f);
		Assert.Equal(StageManager.STATE.START_EFFECT_WAITING, Stage.state);
		Assert.NotNull(Named("CharaPopEffect"));
		Assert.Null(Named("Cat"));
		StepUntil(() => Stage.state == StageManager.STATE.NORMAL);
		Assert.Null(Named("CharaPopEffect"));
		Assert.NotNull(Named("Cat"));
		Assert.Equal(400m, Hp);
		Assert.True(Reported("audio: play bgm main"));
		// The lap text shows loopCount plus one.
		Assert.Equal("2周目", Named("LoopText").GetComponent<Text>().text);
		Assert.NotNull(Named("SpecialDialog_tutorial_loop"));

		// Waits for the first damage so the reload can prove a non-full HP is restored rather than
		// reset.
		StepUntil(() => Hp < 400m);
		decimal hp = Hp;
		StageScene.Load();
		Engine.Step();
		Assert.Equal(StageManager.STATE.NORMAL, Stage.state);
		Assert.Equal(hp, Hp);
		Engine.Wait(1.2f);
		Assert.Null(Named("CharaPopEffect"));
		Assert.Null(Named("SpecialDialog_tutorial_loop"));

		// a restart during the next stage's intro does not take the HP saved on this stage
		Find<HpManager>().DebugKill();
		StepUntil(() => Named("StageClearNextButton") != null);
		Click("StageClearNextButton");
		Engine.Wait(0.5f);
		Assert.Equal(StageManager.STATE.START_EFFECT_WAITING, Stage.state);
		// The reload lands during the intro of the next stage, where the HP saved earlier belongs
		// to the previous stage.
		StageScene.Load();
		Engine.Step();
		Assert.Equal(StageManager.STATE.NORMAL, Stage.state);
		// 1000 is the full HP of the stage reached after clearing, not the value saved before the
		// kill.
		Assert.Equal(1000m, Hp);
	}

	[Fact]
	public void IdlePopsPayCoinsHitTheBossAndDropItems()
	{
		// Money rate level 3 makes each coin worth 3; attack level 2 together with holding item 3
		// gives 5 damage per ball.
		Saved("statusLv_moneyRate", 3);
		Saved("statusLv_attack", 2);
		Saved("itemHaveNum_3", 1);
		Start();
		PopManager pops = Find<PopManager>();
		decimal damage = Find<DamageManager>().GetGamageNum(1);
		Engine.Wait(20f);
		Assert.Equal(5m, damage);
		Assert.True(pops.GetAlreadyPopCoinNum() > 0 && pops.GetAlreadyPopBallNum() > 0);
		Assert.Equal(3m * pops.GetAlreadyPopCoinNum(), GameMoney.Get());
		// Stage 0 starts at 50 HP, and every ball so far has dealt the same damage.
		Assert.Equal(50m - damage * pops.GetAlreadyPopBallNum(), Hp);
		Assert.Equal(Hp.ToString(CultureInfo.InvariantCulture), PlayerPrefs.GetString("currentHp"));
		Assert.NotEmpty(Dropped());
	}

	[Fact]
	public void TappingADroppedItemCollectsIt()
	{
		Start();
		StepUntil(() => Dropped().Length > 0);
		Item item = Dropped()[0];
		int id = item.itemId;
		Vector3 p = Camera.main.WorldToScreenPoint(item.transform.position);
		// The item is expected to leave the drop list at once, while the stock count may take up
		// to 5 seconds.
		Program.Tap(p.x, p.y);
		Assert.DoesNotContain(item, Dropped());
		StepUntil(() => PlayerPrefs.GetInt("itemHaveNum_" + id) == 1, 5f);
		decimal attack = Find<ItemManager>().GetItemMasterData(id).attack_num;
		Assert.Equal(1, PlayerPrefs.GetInt("itemNewState_" + id));
		// One item of 24 gives 1/24, about 4.17, shown as 4.2%.
		Assert.Equal("4.2%", TextOf("CompPerText").text);
		Assert.Equal(attack.ToString(), TextOf("AttackSumText").text);
		Assert.Equal("+" + attack, Named("AttackAddText").GetComponent<Text>().text);
	}

	[Fact]
	public void DropsComeFromTheStagePoolWithinStock()
	{
		// Holding 998 of item 1 leaves room for exactly one more before the stock limit.
		Saved("levelStage", 7);
		Saved("gameMoney", "1000000");
		Saved("itemHaveNum_1", 998);
		Start();
		Engine.Wait(40f);
		int[] ids = Dropped().Select(i => i.itemId).ToArray();
		Assert.True(ids.Length >= 4);
		Assert.Equal(1, ids.Count(id => id == 1));
		// 13: the 1000-damage balls meet its max_damage condition
		Assert.All(ids, id => Assert.True(id <= 4 && id != 2 || id == 13 || id >= 14 && HoldsNow(id, false), "dropped " + id));
	}

	[Fact]
	public void DropPickFollowsWeightsAndStock()
	{
		// 999 is at the stock limit, so item 2 must drop out of the pick.
		Saved("itemHaveNum_2", 999);
		Start();
		ItemManager items = Find<ItemManager>();
		int[] picks = Enumerable.Range(0, 20000).Select(i => items.GetPopItemId()).ToArray();
		// Item 1 weighs 10 and item 0 weighs 8; each clock item that currently holds adds 3. With
		// none holding, item 1 should take 10/18, about 0.556, within 0.012.
		double weight = 18 + new[] { 14, 15, 19 }.Count(id => HoldsNow(id, false)) * 3;
		Assert.InRange(picks.Count(id => id == 1) / 20000.0, 10 / weight - 0.012, 10 / weight + 0.012);
		Assert.InRange(picks.Count(id => id == 0) / 20000.0, 8 / weight - 0.012, 8 / weight + 0.012);
		Assert.DoesNotContain(2, picks);
		// No reload follows, so the pick reads the stock again on each call.
		Saved("itemHaveNum_2", 998);
		Assert.True(Drops(2));
	}

	/// <summary>
	/// The below and met values differ by one, so each row shows the exact threshold; for gameMoney
	/// the higher value is the one that fails.
	/// </summary>
	[Theory]
	[InlineData("statusLv_attack", 9, 10, 10)]
	[InlineData("statusLv_moneyRate", 9, 10, 11)]
	[InlineData("statusLv_feverTime", 4, 5, 12)]
	[InlineData("highScore", "99", "100", 13)]
	[InlineData("gameMoney", "1235", "1234", 17)]
	public void SpecialItemJoinsOnceItsSavedConditionHolds(string key, object below, object met, int id)
	{
		Saved(key, below);
		Start();
		Assert.False(Drops(id));
		// Set after the scene has started, so the condition is read at pick time, not when the
		// stage loads.
		Saved(key, met);
		Assert.True(Drops(id));
	}

	[Fact]
	public void SpecialItemsJoinWhilePlayReachesTheirCondition()
	{
		Saved("levelStage", 2);
		Saved("stageInitFlag", 1);
		// With stageInitFlag set and the HP saved on this same stage, the entry keeps 334 instead
		// of playing the intro.
		Saved("currentHp", "334");
		Saved("currentHpStage", 2);
		Saved("gameMoney", "1000000");
		StageScene.Start(dataPath, 1);
		Engine.Step();
		PopManager pops = Find<PopManager>();
		Assert.False(Drops(16));
		// Item 16 joins only at exactly 333 HP: it is absent at 334 and again at 332.
		StepUntil(() => Hp == 333m);
		Assert.True(Drops(16));
		StepUntil(() => Hp == 332m);
		Assert.False(Drops(16));
		StepUntil(() => pops.GetAlreadyPopCoinNum() == 29);
		Assert.False(Drops(6));
		StepUntil(() => pops.GetAlreadyPopCoinNum() == 30);
		Assert.True(Drops(6));
		StepUntil(() => pops.GetAlreadyPopBallNum() == 29);
		Assert.False(Drops(7));
		StepUntil(() => pops.GetAlreadyPopBallNum() == 30);
		Assert.True(Drops(7));
		// Holding items 1 to 11 is not enough for item 8; it needs item 12 as well.
		for (int id = 1; id <= 11; id++) PlayerPrefs.SetInt("itemHaveNum_" + id, 1);
		Assert.False(Drops(8));
		PlayerPrefs.SetInt("itemHaveNum_12", 1);
		Assert.True(Drops(8));
	}

	[Fact]
	public void FeverWaitsForAFreeStagePopsByItsWeightsAndItemsJoinWhenTheirConditionHoldsNow()
	{
		Start();
		foreach (int id in new[] { 14, 15, 19 }) Assert.Equal(HoldsNow(id, false), Drops(id));
		Assert.False(Drops(9));
		Assert.False(Drops(18));
		FeverManager fever = Find<FeverManager>();
		PopManager pops = Find<PopManager>();
		// Only balls can pop during fever, so the coin count must stay flat.
		pops.feverPopWeightData = new PopWeightData { ballPopWeight = 1 };
		Click("ShopButton");
		fever.SetFeverGaugeMaxWithoutDialog();
		int popped = pops.GetAlreadyPopCoinNum() + pops.GetAlreadyPopBallNum();
		Engine.Wait(5f);
		// the full gauge waits while the shop is open; pops go on, and item 9 can be picked meanwhile
		Assert.False(fever.isFeverMode());
		Assert.True(pops.GetAlreadyPopCoinNum() + pops.GetAlreadyPopBallNum() > popped);
		Assert.True(Drops(9));
		Click("ShopCloseButton");
		Assert.True(fever.isFeverMode());
		Engine.Wait(0.5f);
		Assert.Equal("fever", AudioManager.Instance.currentBgm);
		Assert.False(Drops(9));
		Assert.Equal(HoldsNow(18, true), Drops(18));
		int coins = pops.GetAlreadyPopCoinNum(), balls = pops.GetAlreadyPopBallNum();
		Engine.Wait(10f);
		Assert.Equal(coins, pops.GetAlreadyPopCoinNum());
		// Ten seconds of fever is expected to give about ten balls, allowing one either way for
		// step boundaries.
		Assert.InRange(pops.GetAlreadyPopBallNum(), balls + 9, balls + 11);
	}

	[Fact]
	public void ClearingPaysTheBonusSharesAndNextLoadsTheNextStage()
	{
		Saved("levelStage", 1);
		Start();
		Assert.NotNull(Named("SpecialDialog_tutorial_shopVideoAd"));
		decimal money = GameMoney.Get();
		Find<HpManager>().DebugKill();
		Engine.Step();
		Assert.Null(Named("SpecialDialog_tutorial_shopVideoAd"));
		Assert.NotNull(Named("DeadEffect"));
		Engine.Wait(6.5f);
		// 300 is the clear bonus for this stage; the video button adds 150 more and then
		// disappears.
		Assert.Equal(money + 300m, GameMoney.Get());
		Assert.Equal(2, PlayerPrefs.GetInt("levelStage"));
		Assert.Equal(0, PlayerPrefs.GetInt("stageInitFlag"));
		string text = "ステージ2の「こわれた時計」を倒した！\n#ガラクタ討伐 https://example.com/app";
		Click("StageClearLineButton");
		Click("StageClearTwitterButton");
		Click("StageClearVideoButton");
		Assert.True(Reported("share: line " + text));
		Assert.Contains(Engine.Reports, r => r.StartsWith("share: twitter image ") && !r.Contains("(none)") && r.EndsWith(" " + text));
		Assert.Equal(money + 450m, GameMoney.Get());
		Assert.Null(Named("StageClearVideoButton"));
		Click("StageClearNextButton");
		// The next button leaves through the scene manager; stage 2 then starts at its full 400
		// HP.
		Assert.True(Reported("scene: scene_manager"));
		Engine.Wait(3f);
		Assert.Equal(400m, Hp);
	}

	/// <summary>
	/// Stage 12 is the last regular stage: clearing it returns to 0 and adds a loop, and the true
	/// boss 9999 does the same.
	/// </summary>
	[Theory]
	[InlineData(0, 0, 1, 0)]
	[InlineData(11, 0, 12, 0)]
	[InlineData(12, 0, 0, 1)]
	[InlineData(9999, 1, 0, 2)]
	public void ClearingAdvancesTheStageAndLoopsAfterTheLast(int stage, int loop, int next, int nextLoop)
	{
		Saved("levelStage", stage);
		Saved("loopCount", loop);
		Start();
		Find<HpManager>().DebugKill();
		Engine.Wait(2.5f);
		Assert.Equal(next, PlayerPrefs.GetInt("levelStage"));
		Assert.Equal(nextLoop, PlayerPrefs.GetInt("loopCount"));
		// the true boss has no reward effect: straight on to the story
		Assert.Equal(stage == 9999, Reported("scene: scene_manager"));
	}

	[Theory]
	[InlineData(0, false)]
	[InlineData(12, true)]
	public void PauseSchedulesRemindersAndResumeCancelsThem(int stage, bool feverFull)
	{
		Saved("levelStage", stage);
		if (feverFull) Saved("feverChargeStartTime", "0");
		Start();
		Engine.Pause(true);
		// Each entry reads as index, delay in seconds and text, split into at most three parts so
		// the text may hold spaces.
		string[][] n = Notification.scheduled.Select(e => e.Split(' ', 3)).ToArray();
		// For stage 0 without a full gauge this expects 5 tips, 1 fever notice and 14 daily
		// notices, 20 in all.
		int tips = stage < 12 ? 5 : 0, fever = feverFull ? 0 : 1;
		Assert.Equal(tips + fever + 14, n.Length);
		Assert.Equal(Enumerable.Range(0, n.Length).Select(i => i.ToString()), n.Select(e => e[0]));
		if (tips > 0) Assert.Equal(new[] { "120", "3600", "10800", "21600", "43200" }, n.Take(5).Select(e => e[1]));
		double feverSec = 0;
		if (fever > 0) {
			// The fever notice sits at index 5 only when the five tips come first, which holds
			// whenever fever is 1 in these rows.
			feverSec = double.Parse(n[5][1], CultureInfo.InvariantCulture);
			Assert.InRange(feverSec, 175, 180);
			Assert.Equal(S("SYSTEM_NOTICE_FEVER"), n[5][2]);
		}
		string[][] daily = n.Skip(tips + fever).ToArray();
		// One daily notice per day for 14 days, at multiples of 86400 seconds.
		Assert.Equal(Enumerable.Range(1, 14).Select(d => (d * 86400).ToString()), daily.Select(e => e[1]));
		// The tip texts are compared sorted, so their order across the days may vary.
		Assert.Equal(Enumerable.Range(1, 14).Select(t => S("SYSTEM_NOTICE_TIPS" + t.ToString("00"))).OrderBy(s => s), daily.Select(e => e[2]).OrderBy(s => s));
		Engine.Pause(false);
		Assert.Empty(Notification.scheduled);
		Assert.True(Reported("ad: resumed"));

		if (feverFull) return;
		// the clock passes the notice's seconds (less one) while the game is closed, then that second
		foreach (double sec in new[] { feverSec - 1, 1 }) {
			long start = long.Parse(PlayerPrefs.GetString("feverChargeStartTime"));
			// The start time is stored as ticks, so moving it back by the notice's seconds
			// simulates that time passing while closed.
			Saved("feverChargeStartTime", (start - TimeSpan.FromSeconds(sec).Ticks).ToString());
			StageScene.Load();
			Engine.Step();
			Assert.Equal(sec == 1, Find<FeverManager>().isFeverMode());
		}
	}

	/// <summary>
	/// Values are truncated toward zero and grouped in four-digit units; only the top two groups
	/// show, and a zero group is left out, as 100000001 shows.
	/// </summary>
	[Theory]
	[InlineData("9999.9", "9999")]
	[InlineData("-0.5", "0")]
	[InlineData("10000", "1万")]
	[InlineData("123456789", "1億2345万")]
	[InlineData("100000001", "1億")]
	[InlineData("-250000000", "-2億5000万")]
	[InlineData("10000000000000000000000000000", "1穣")]
	public void NumbersShowInFourDigitUnits(string num, string text)
	{
		Assert.Equal(text, NumStringConverter.NumConvertToDispString(decimal.Parse(num, CultureInfo.InvariantCulture)));
	}

	/// <summary>
	/// Only integer digits count: the fraction of 333.9 and the sign of -22 are ignored, and a
	/// single digit such as 7 is not a repeat.
	/// </summary>
	[Theory]
	[InlineData("7", false, 7)]
	[InlineData("11", true, 2)]
	[InlineData("5556", false, 21)]
	[InlineData("333.9", true, 9)]
	[InlineData("-22", true, 4)]
	[InlineData("1234", false, 10)]
	[InlineData("99999999999999999999", true, 180)]
	public void ZoromeAndDigitSumReadTheIntegerDigits(string num, bool zorome, int sum)
	{
		decimal value = decimal.Parse(num, CultureInfo.InvariantCulture);
		// Twenty nines sum to 180, and the check against sum + 1 shows the match is exact.
		Assert.Equal(zorome, NumStringConverter.IsZorome(value));
		Assert.True(NumStringConverter.IsNumSumEqual(value, sum));
		Assert.False(NumStringConverter.IsNumSumEqual(value, sum + 1));
	}
}
