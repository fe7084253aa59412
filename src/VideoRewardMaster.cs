/// <summary>
/// One slot of the video reward roulette: coins (times the moneyRate param) and an optional
/// freebie ("artifact" or empty); drawn by weight once the video count reaches min_count.
/// </summary>
public class VideoRewardMaster : MasterBase {

	public int id { get; private set; }
	public decimal coin { get; private set; }
	public string freebie { get; private set; }
	public int weight { get; private set; }
	public int min_count { get; private set; }
}
