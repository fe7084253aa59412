/// <summary>
/// A status as of now, built fresh by StatusManager.GetStatusData.
/// </summary>
public class StatusData {
	public string id;
	public int currentLv;
	public bool isNextLvAbailable;
	public decimal lvParam;
	public decimal lvParamForNextLv;
	public string lvParamUnitName;
	public decimal requireMoneyForNextLv;
}
