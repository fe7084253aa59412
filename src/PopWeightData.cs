
/// <summary>
/// Relative weights of what one pop gives: a coin, an item or a ball.
/// </summary>
[System.Serializable]
public class PopWeightData {
	public int coinPopWeight;
	public int itemPopWeight;
	public int ballPopWeight;
}
