/// <summary>
/// Text put after every share (hashtag and store link).
/// </summary>
public static class ShareTextManager {

	public static string GetShareAfterText()
	{
		return StringManager.Instance.Get("SYSTEM_SHARE_AFTER_TEXT");
	}
}
