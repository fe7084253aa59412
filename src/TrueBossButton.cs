using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Button to the true boss, shown while looping; it can be pressed once every item is owned.
/// </summary>
public class TrueBossButton : MonoBehaviour {

	public Text percentText;
	public Button button;

	void Awake() {
		this.button.onClick.AddListener(this.OnButtonClick);
	}

	public void UpdateCompPer(float compPercent) {
		this.percentText.text = compPercent.ToString("F1") + "%";
		// コンプ率100%の時だけ押せる
		this.button.interactable = compPercent >= 100f;
	}

	private void OnButtonClick() {
		FindObjectOfType<LevelManager>().SetLevelToTrueBossEventState();
		FindObjectOfType<AdManager>().HideBanner();
		Application.LoadLevel("scene_manager");
	}
}
