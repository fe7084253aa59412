/*
 * Remembers the number last written to the Text. UpdateNum starts a count from it, and Update
 * interpolates linearly by elapsed time until the duration passes, then writes the exact target.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// On a Text: counts the shown number from the current one to a new one over a duration.
/// </summary>
public class NumTextUpdater : MonoBehaviour {

	private Text numText;
	private decimal currentNum = 0;
	private decimal fromNum = 0;
	private decimal toNum = 0;
	private float duration = 0f;
	private float timer = 0f;
	private bool isUpdating = false;

	public void UpdateNum(decimal num, float duration)
	{
		// The count starts from the shown value, so a new call in mid-count carries on from there.
		this.fromNum = this.currentNum;
		this.toNum = num;
		this.duration = duration;
		this.timer = 0f;
		this.isUpdating = true;

		// A zero or negative duration writes the target at once, so Update never divides by it.
		if (duration <= 0f) {
			this.SetNum(num);
			this.isUpdating = false;
		}
	}

	void Update()
	{
		if (!this.isUpdating) {
			return;
		}

		this.timer += Time.deltaTime;
		if (this.timer >= this.duration) {
			this.SetNum(this.toNum);
			this.isUpdating = false;
			return;
		}
		// From 0 to 100 over 0.5 s, a timer of 0.2 shows 40.
		this.SetNum(this.fromNum + (this.toNum - this.fromNum) * (decimal)(this.timer / this.duration));
	}

	private void SetNum(decimal num)
	{
		if (this.numText == null) {
			this.numText = GetComponent<Text>();
		}
		this.currentNum = num;
		this.numText.text = NumStringConverter.NumConvertToDispString(num);
	}
}
