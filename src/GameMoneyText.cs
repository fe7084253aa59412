using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// On the money Text: shows GameMoney and counts to a new amount over the duration.
/// </summary>
public class GameMoneyText : MonoBehaviour {

	private Text moneyText;
	private float duration = 0.5f;
	private decimal dispMoney = 0;
	private decimal fromMoney = 0;
	private decimal toMoney = 0;
	private float timer = 0f;

	void Awake()
	{
		this.moneyText = GetComponent<Text>();
	}

	void Start()
	{
		this.toMoney = GameMoney.Get();
		this.SetMoney(this.toMoney);
	}

	void Update()
	{
		decimal money = GameMoney.Get();
		if (money != this.toMoney) {
			this.fromMoney = this.dispMoney;
			this.toMoney = money;
			this.timer = 0f;
		}

		if (this.dispMoney == this.toMoney) {
			return;
		}

		this.timer += Time.deltaTime;
		if (this.timer >= this.duration) {
			this.SetMoney(this.toMoney);
		} else {
			this.SetMoney(this.fromMoney + (this.toMoney - this.fromMoney) * (decimal)(this.timer / this.duration));
		}
	}

	public void SetDuration(float duration)
	{
		this.duration = duration;
	}

	private void SetMoney(decimal money)
	{
		this.dispMoney = money;
		this.moneyText.text = NumStringConverter.NumConvertToDispString(money);
	}
}
