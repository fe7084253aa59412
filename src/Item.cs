using UnityEngine;

/// <summary>
/// A dropped item on the stage (tag "item", layer "item"); ItemManager reads its id when tapped.
/// </summary>
public class Item : MonoBehaviour {

	public int itemId;
}
