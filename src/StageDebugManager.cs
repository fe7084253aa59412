/*
 * A debug panel drawn with Unity's immediate-mode GUI. It lets a tester jump to a stage, set
 * status levels and the loop count, grant money and items, run gachas and purchase callbacks, and
 * force stage events through the scene's managers. Start either seeds the sliders from the current
 * LevelManager and StatusManager values or, when debug mode is off, destroys the object. OnGUI
 * rebuilds every control each frame, and a button's action runs only in the frame it reports a
 * click. Every action looks up its manager with FindObjectOfType at click time, so no reference is
 * cached here.
 */
using UnityEngine;

public class StageDebugManager : MonoBehaviour {

	/// <summary>
	/// Copied from Define.DEBUG_MODE when the component is created; the Hide button clears it at
	/// runtime.
	/// </summary>
	private bool DebugMode = Define.DEBUG_MODE;

	/// <summary>
	/// Kept as float because GUI.HorizontalSlider returns float; each value is cut to a whole
	/// number right after its slider is drawn.
	/// </summary>
	private float stageLv = 1;
	private float attackLv = 1;
	private float moneyLv = 1;
	private float feverLv = 1;

	private float loopCount = 1;

	void Start () {
		if (this.DebugMode) {
			//現在のステージレベルを初期値にする
			this.stageLv = FindObjectOfType<LevelManager> ().getCurrentLevelStage () + 1;
			//攻撃力を初期値にする
			this.attackLv = FindObjectOfType<StatusManager>().GetStatusLv("attack");
			//所持金の倍率の初期値を設定する
			this.moneyLv = FindObjectOfType<StatusManager>().GetStatusLv("moneyRate");
			//フィーバータイムの初期値を設定する
			this.feverLv = FindObjectOfType<StatusManager>().GetStatusLv("feverTime");

			this.loopCount = FindObjectOfType<LevelManager>().getLoopCount();
		} else {
			Destroy (this.gameObject);
		}
	}

	public void OnGUI ()
	{
		if (this.DebugMode) 
		{
			int posX = 10;
			int posY = 10;
			// Rows are a 25th of the screen height with 2 pixels between them, and controls are a
			// third of the width; on a 1920-pixel-tall screen a row is 76 and the step is 78.
			int height = Screen.height / 25;
			int space = height + 2;
			int width = Screen.width / 3;

			int offsetY = 0;

			// The post-increment draws the button on the current row and then advances. Sliders
			// use offsetY without incrementing, so each one sits to the right of the button drawn
			// after it, at posX + width.
			if (GUI.Button (new Rect (posX, posY + offsetY++*space, width, height), "All Reset"))
			{
				PlayerPrefs.DeleteAll ();
			}

			stageLv = GUI.HorizontalSlider (new Rect (posX + width, posY + offsetY * space, width, height), stageLv, 1, 99);
			// Truncating keeps the button label and the value sent to the manager whole.
			stageLv = (int)stageLv;

			//ステージデバッグ
			if (GUI.Button (new Rect (posX, posY + offsetY++*space, width, height), "Go Stage " + stageLv))
			{
				//ステージレベルを更新し、体力をMaxにしてステージ画面へ
				FindObjectOfType<LevelManager> ().SetDebugLv((int)stageLv - 1); 
				FindObjectOfType<HpManager> ().DebugSetHpMax ();
				FindObjectOfType<AdManager>().HideBanner();
				// Clearing this key makes StageManager's Start treat the loaded stage as a fresh
				// entry, with the intro and HP refill.
				PlayerPrefs.SetInt ("stageInitFlag", 0);
				Application.LoadLevel ("stage");
			}

			//攻撃力設定
			attackLv = GUI.HorizontalSlider (new Rect (posX + width, posY + offsetY * space, width, height), attackLv, 1, 999);
			attackLv = (int)attackLv;

			if (GUI.Button (new Rect (posX, posY + offsetY++*space, width, height), "Set Attack Lv = " + attackLv))
			{
				FindObjectOfType<StatusManager>().SetStatusLv("attack", (int)attackLv);
			}

			//所持金倍率設定
			moneyLv = GUI.HorizontalSlider (new Rect (posX + width, posY + offsetY * space, width, height), moneyLv, 1, 150);
			moneyLv = (int)moneyLv;

			if (GUI.Button (new Rect (posX, posY + offsetY++*space, width, height), "Set Money Lv = " + moneyLv))
			{
				//ステータスレベルを更新する
				FindObjectOfType<StatusManager>().SetStatusLv("moneyRate", (int)moneyLv);
			}

			//フィーバータイムの継続時間設定
			feverLv = GUI.HorizontalSlider (new Rect (posX + width, posY + offsetY * space, width, height), feverLv, 1, 99);
			feverLv = (int)feverLv;

			if(GUI.Button(new Rect(posX,posY + offsetY++*space,width,height),"Set Fever Lv = " + feverLv))
			{
				FindObjectOfType<StatusManager>().SetStatusLv("feverTime", (int)feverLv);
			}

			// Unlike the other sliders, this one starts at 0.
			loopCount = GUI.HorizontalSlider (new Rect (posX + width, posY + offsetY * space, width, height), loopCount, 0, 10);
			loopCount = (int)loopCount;

			if(GUI.Button(new Rect(posX,posY + offsetY++*space,width,height),"Set Loop Count = " + loopCount))
			{
				FindObjectOfType<LevelManager>().SetDebugLoopCount((int)loopCount);
			}				

			//コイン100枚取得
			if (GUI.Button (new Rect (posX, posY + offsetY++*space, width, height), "Money Get Coin x 100"))
			{
				// Grants 100 coins scaled by the current moneyRate parameter.
				GameMoney.Add (FindObjectOfType<StatusManager> ().GetLvParam ("moneyRate") * 100);
			}

			//お金最大化
			if(GUI.Button(new Rect(posX,posY + offsetY++*space,width,height),"Money Max"))
			{
				// One press adds a very large amount.
				var bigMoney = 999900000000000000000000000m;
				GameMoney.Add (bigMoney);
			}

			//フィーバーゲージマックス
			if (GUI.Button (new Rect (posX, posY + offsetY++*space, width, height), "Fever Max"))
			{
				FindObjectOfType<FeverManager> ().SetFeverGaugeMax ();
			}

			if(GUI.Button(new Rect(posX,posY + offsetY++*space,width,height),"Kill"))
			{
				FindObjectOfType<HpManager>().DebugKill();
			}

			if(GUI.Button(new Rect(posX,posY + offsetY++*space,width,height),"Go to Story"))
			{
				//ストーリー画面に進む
				FindObjectOfType<AdManager>().HideBanner();
				AudioManager.Instance.StopBgmImmediately();
				Application.LoadLevel("story");
			}

			if(GUI.Button(new Rect(posX,posY + offsetY++*space,width,height),"Stage & Story Lv Add"))
			{
				FindObjectOfType<LevelManager>().incrementCurrentLevelStage();
				FindObjectOfType<LevelManager>().incrementCurrentLevelStory();
			}

			if(GUI.Button(new Rect(posX,posY + offsetY++*space,width,height),"Hide"))
			{
				// From the next frame OnGUI draws nothing. The object stays alive, and nothing
				// here sets the flag back.
				DebugMode = false;
			}
				
			if(GUI.Button(new Rect(posX,posY + offsetY++*space,width,height),"reset highscore"))
			{
				HighScore.DebugReset();
			}

			if(GUI.Button(new Rect(posX,posY + offsetY++*space,width,height),"GACHA 1"))
			{
				int gachaType = 1;
				// The gacha runs only when ItemGachaManager allows it; otherwise a title dialog is
				// shown.
				if(FindObjectOfType<ItemGachaManager>().IsCanExecGacah(gachaType))
				{
					FindObjectOfType<ItemGachaManager>().ExecGacha(gachaType);
				}
				else
				{
					Dialog.ShowTitleDialog("ガチャ不可");
				}
			}

			if(GUI.Button(new Rect(posX,posY + offsetY++*space,width,height),"GACHA 3"))
			{
				int gachaType = 3;
				if(FindObjectOfType<ItemGachaManager>().IsCanExecGacah(gachaType))
				{
					FindObjectOfType<ItemGachaManager>().ExecGacha(gachaType);
				}
				else
				{
					Dialog.ShowTitleDialog("ガチャ不可");
				}
			}

			if(GUI.Button(new Rect(posX,posY + offsetY++*space,width,height),"GO TROY STAGE"))
			{
				FindObjectOfType<AdManager>().HideBanner();
				FindObjectOfType<LevelManager>().SetLevelToTrueBossEventState();
				Application.LoadLevel("scene_manager");
			}

			if(GUI.Button(new Rect(posX,posY + offsetY++*space,width,height),"Exec 1000 Drop"))
			{
				// Applies the normal pop weights in one step: money equals moneyRate times
				// coinPopWeight, there are itemPopWeight item rolls, and damage equals
				// GetGamageNum(1) times ballPopWeight. The results are listed in a single dialog.
				var popWeightData = FindObjectOfType<PopManager>().normalPopWeightData;

				string resultDispText = string.Empty;

				//内訳
				var dropMoney = FindObjectOfType<StatusManager>().GetLvParam("moneyRate") * popWeightData.coinPopWeight;
				GameMoney.Add (dropMoney);
				resultDispText += "お金+" + NumStringConverter.NumConvertToDispString (dropMoney) + "\n";

				for (int i = 0; i < popWeightData.itemPopWeight; i++)
				{
					int dropItemId = FindObjectOfType<ItemManager>().GetPopItemId();

					// Rolls that return id 0 add nothing, either to the stage or to the summary
					// text.
					if (dropItemId != 0)
					{
						FindObjectOfType<ItemManager>().AddStagePopItem(dropItemId);

						var itemMaster = FindObjectOfType<ItemManager>().GetItemMasterData(dropItemId);
						resultDispText += "アイテム+" + itemMaster.name + "(レア度" + itemMaster.rarity + ")\n";
					}
				}

				var damage = FindObjectOfType<DamageManager>().GetGamageNum(1) * popWeightData.ballPopWeight;
				FindObjectOfType<HpManager>().minusCurrentHp(damage);
				resultDispText += "ダメージ+" + NumStringConverter.NumConvertToDispString (damage);

				Dialog.ShowTitleDialog(resultDispText);
			}

			if(GUI.Button(new Rect(posX,posY + offsetY++*space,width,height),"Item 100 Get"))
			{
				for(int i = 0; i < 100; i++)
				{
					int dropItemId = FindObjectOfType<ItemManager>().GetPopItemId();
					if (dropItemId != 0)
					{
						FindObjectOfType<ItemManager>().AddStagePopItem(dropItemId);
					}
				}
			}

			if(GUI.Button(new Rect(posX,posY + offsetY++*space,width,height),"Gacha Item 10 Get"))
			{
				for(int i = 0; i < 10; i++)
				{
					// Draws from the gacha table with argument 0 and adds only nonzero ids as
					// gacha items.
					int dropItemId = FindObjectOfType<ItemManager>().GetGachaPopItemId(0);
					if (dropItemId != 0)
					{
						FindObjectOfType<ItemManager>().AddGachaPopItem(dropItemId);
					}
				}
			}

			if(GUI.Button(new Rect(posX,posY + offsetY++*space,width,height),"All Item Get"))
			{
				// Adds one of every item in the master data through AddDebugItem.
				foreach(ItemMaster itemData in FindObjectOfType<ItemManager>().GetAllItemMasterData())
				{
					FindObjectOfType<ItemManager>().AddDebugItem(itemData.id);
				}
			}

			if(GUI.Button(new Rect(posX,posY + offsetY++*space,width,height),"Debug Pruchase MoneyLvUp"))
			{
				// The list is indexed by position, so it must hold at least five entries for the
				// Gacha3 button's index 4.
				var purchaseItemData = FindObjectOfType<InAppPurchaseManager>().purchaseItemDataList[1]; //ID:1 お金ボタン

				//デバックでコールバックを直接呼べば関係が無いのだが、キチンと送られている事を確認すためにiOSのアイテムIDを経由する
				FindObjectOfType<InAppPurchaseManager>().PurchaseDone(purchaseItemData.iOSProductId);
			}

			if(GUI.Button(new Rect(posX,posY + offsetY++*space,width,height),"Debug Pruchase Gacha1"))
			{
				var purchaseItemData = FindObjectOfType<InAppPurchaseManager>().purchaseItemDataList[3]; //ID:3 ガチャ１ボタン

				//デバックでコールバックを直接呼べば関係が無いのだが、キチンと送られている事を確認すためにiOSのアイテムIDを経由する
				FindObjectOfType<InAppPurchaseManager>().PurchaseDone(purchaseItemData.iOSProductId);
			}

			if(GUI.Button(new Rect(posX,posY + offsetY++*space,width,height),"Debug Pruchase Gacha3"))
			{
				var purchaseItemData = FindObjectOfType<InAppPurchaseManager>().purchaseItemDataList[4]; //ID:4 ガチャ３ボタン

				//デバックでコールバックを直接呼べば関係が無いのだが、キチンと送られている事を確認すためにiOSのアイテムIDを経由する
				FindObjectOfType<InAppPurchaseManager>().PurchaseDone(purchaseItemData.iOSProductId);
			}
		}
	}

}
