using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Simple message dialog from the Prefab/ui/Dialog prefab (children TitleText, BodyText, OkButton);
/// OK removes it.
/// </summary>
public static class Dialog {

	private static readonly string PrefabPath = "Prefab/ui/Dialog";

	public static void ShowTitleDialog(string title)
	{
		ShowNormalDialog(title, string.Empty);
	}

	public static void ShowNormalDialog(string title, string body)
	{
		GameObject dialog = GameObject.Instantiate(Resources.Load<GameObject>(PrefabPath));
		dialog.transform.Find("TitleText").GetComponent<Text>().text = title;
		dialog.transform.Find("BodyText").GetComponent<Text>().text = body;
		dialog.transform.Find("OkButton").GetComponent<Button>().onClick.AddListener(() => {
			GameObject.Destroy(dialog);
		});
	}
}
