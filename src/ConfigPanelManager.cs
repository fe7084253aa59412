using UnityEngine;
using System.Collections;
using uTools;

/// <summary>
/// The config panel slides in and out with its uTweenPosition, like the item panel and the shop.
/// </summary>
public class ConfigPanelManager : MonoBehaviour {

	public GameObject configPanel;

	public bool isShowing;

	void Start () {
		this.configPanel.SetActive(false);
	}

	public void Show() {
		if (this.isShowing) return;
		this.configPanel.SetActive(true);
		AudioManager.Instance.PlaySe("menu2");
		this.configPanel.GetComponent<uTweenPosition>().Toggle();
		this.isShowing = true;
	}

	public void Hide() {
		if (!this.isShowing) return;
		AudioManager.Instance.PlaySe("menu1");
		this.configPanel.GetComponent<uTweenPosition>().Toggle();
		this.isShowing = false;

		// スライドが終わってから非表示。0.5秒以内にまた開いたらそのまま
		StartCoroutine(this.Delay(0.5f, () => {
			if (!this.isShowing) {
				this.configPanel.SetActive(false);
			}
		}));
	}

	/// <summary>
	/// Slides the panel out with no sound and no deactivation.
	/// </summary>
	public void forceHide() {
		if (!this.isShowing) return;
		this.configPanel.GetComponent<uTweenPosition>().Toggle();
		this.isShowing = false;
	}

	private IEnumerator Delay(float time, System.Action callback) {
		yield return new WaitForSeconds(time);
		callback();
	}
}
