using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Server notice dialog (beside SpecialDialog on the same prefab): shows the text and opens the link.
/// </summary>
public class ServerNoticeSpecialDialog : MonoBehaviour {

	public Text noticeText;

	private serverNoticeData data;

	public void SetData(serverNoticeData data) {
		this.data = data;
		this.noticeText.text = data.text;
	}

	public void OnButtonClick() {
		if (!string.IsNullOrEmpty(this.data.link_url)) {
			Application.OpenURL(this.data.link_url);
		}
	}
}
