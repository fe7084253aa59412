using UnityEngine;

/// <summary>
/// On the money Text (beside its NumTextUpdater): shows GameMoney and counts to a new amount over the duration.
/// </summary>
public class GameMoneyText : MonoBehaviour {

	private NumTextUpdater numTextUpdater;
	private float duration = 0.5f;
	private decimal shownMoney = -1;

	void Awake()
	{
		this.numTextUpdater = GetComponent<NumTextUpdater>();
	}

	void Update()
	{
		decimal money = GameMoney.Get();
		if (money != this.shownMoney) {
			// 最初の表示はカウントせずにそのまま出す
			this.numTextUpdater.UpdateNum(money, (this.shownMoney < 0) ? 0f : this.duration);
			this.shownMoney = money;
		}
	}

	public void SetDuration(float duration)
	{
		this.duration = duration;
	}
}
