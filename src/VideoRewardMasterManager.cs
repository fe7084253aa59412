/*
 * Loads the video reward rows once, through a singleton made on first access, and draws one row by
 * weight. Only rows whose min_count the current video show count has reached, and whose weight is
 * above zero, can be drawn.
 */
using System.Collections.Generic;

/// <summary>
/// Rows of Master/VideoRewardMaster and the weighted draw for the shop video reward.
/// </summary>
public class VideoRewardMasterManager : MasterTableBase<VideoRewardMaster> {

	private static readonly string FilePath = "Master/VideoRewardMaster";

	private static VideoRewardMasterManager instance;
	public static VideoRewardMasterManager Instance {
		get {
			if (instance == null) {
				instance = new VideoRewardMasterManager();
				instance.Load(FilePath);
			}
			return instance;
		}
	}

	public List<VideoRewardMaster> GetAll() {
		return this.All;
	}

	// min_count <= videoShowCount の行から weight で抽選
	public VideoRewardMaster GetRandomResult(int videoShowCount) {
		List<VideoRewardMaster> candidates = new List<VideoRewardMaster>();
		int totalWeight = 0;
		foreach (VideoRewardMaster master in this.All) {
			if (master.min_count <= videoShowCount && master.weight > 0) {
				candidates.Add(master);
				totalWeight += master.weight;
			}
		}
		// 候補がない時は最初の行
		if (totalWeight == 0) {
			// With no rows at all, this index throws.
			return this.All[0];
		}

		// With candidate weights 3 and 1, Range(0, 4) gives 0 to 3: a value from 0 to 2 picks the
		// first row, and 3 is reduced to 0 and picks the second.
		int random = UnityEngine.Random.Range(0, totalWeight);
		foreach (VideoRewardMaster master in candidates) {
			if (random < master.weight) {
				return master;
			}
			random -= master.weight;
		}
		return candidates[candidates.Count - 1];
	}
}
