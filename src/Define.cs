/// <summary>
/// Build settings and fixed numbers of the game.
/// </summary>
public static class Define {

	public const string OS_NAME = "android";

	// リリースビルドは false（デバッグパネルは自分を消す）。開発ビルドは盤面を作る前に true にする
	public static bool DEBUG_MODE = false;

	public const string REVIEW_URL = "https://example.com/app/review";

	// サーバーのお知らせ（このマシンで配る）
	public const string SERVER_NOTICE_ID_PREFIX = "server_notice_";
	public const string SERVER_NOTICE_ROOT_URL = "http://localhost:8080/notice.json";
	public const string SERVER_DEFAULT_PARAM = "?os=" + OS_NAME;

	// シェア完了報酬（moneyRate 倍される）
	public const decimal SNS_SHARE_COMPLETE_REWARD_MONEY = 100;

	// フィーバーゲージが空から満タンになるまでの秒数
	public const float FEVER_CHARGE_SEC = 180f;
}
