/*
 * Steers an item sprite toward a goal object, turning and accelerating each frame until its circle
 * collider touches the goal's. It then plays a sound, spawns the hit effect at the goal, reports
 * its item id to ItemManager and destroys itself 0.5 s later. StartMove must run first, since it
 * sets the sprite, goal and goal collider that the coroutine reads every frame.
 */
using UnityEngine;
using System.Collections;

public class ItemMoveObj : MonoBehaviour {

	public GameObject hitEffectPrefab;
	private float maxRotAddStartTime;
	private GameObject target;
	private Rigidbody2D rigidbody2D;
	private CircleCollider2D selfCol;
	private CircleCollider2D targetCol;
	private float timer;
	private float currentSpeed = 1;
	private float addSpeed = 25;
	private float maxSpeed = 40;
	private float speedAddStartTime = 0.8f;
	private float currentMaxRot = 360;
	private float addMaxRot = 3600;
	private float maxMaxRot = 360;
	private bool isStarted;
	private int itemId;

	void Awake () {
		this.rigidbody2D = this.GetComponent<Rigidbody2D> ();
		this.selfCol = this.gameObject.GetComponent<CircleCollider2D> ();
	}

	public bool IsAlreadyTouched() {
		return this.isStarted;
	}

	public void StartMove( int _itemId, Sprite _sprite, GameObject _goalPosObj) {
		this.itemId = _itemId;
		SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer> ();
		spriteRenderer.sprite = _sprite;
		spriteRenderer.sortingOrder = 1000;
		this.target = _goalPosObj;
		this.targetCol = target.GetComponent<CircleCollider2D> ();
		this.isStarted = true;
		StartCoroutine (MoveUpdate ());
	}

	IEnumerator MoveUpdate() {
		while (true) {
			Move (GetTheta ());
			if (this.selfCol.IsTouching (this.targetCol)){
				break;
			}
			yield return null;
		}
		AudioManager.Instance.PlaySe("decision8");
		Instantiate (this.hitEffectPrefab , this.target.transform.position, Quaternion.identity);

		FindObjectOfType<ItemManager> ().AddStagePopItem (this.itemId);
		Destroy (this.gameObject, 0.5f);
		// Clearing the sprite and zeroing velocity hide and stop the object during the 0.5 s
		// before Destroy takes effect.
		this.GetComponent<SpriteRenderer> ().sprite = null;
		this.rigidbody2D.velocity = Vector2.zero;
	}

	void Move( float rot ) {
		if (rot > this.currentMaxRot) {
			rot = this.currentMaxRot;
		} else if (rot < -this.currentMaxRot) {
			rot = -this.currentMaxRot;
		}
		this.transform.eulerAngles += new Vector3 (0, 0, rot);
		this.timer += Time.deltaTime;
		if (this.timer > this.maxRotAddStartTime){
			UpdateRot ();
		}
		if (this.timer > speedAddStartTime){
			UpdateSpeed ();
		} 
		// Caps speed at the remaining distance per frame so one step cannot carry it past the
		// goal; e.g. 0.2 units away at deltaTime 0.02 allows at most 10 units/s even when
		// currentSpeed is 40.
		float speed = Mathf.Min(this.currentSpeed, Vector2.Distance(this.transform.position, this.target.transform.position) / Time.deltaTime);  

		this.rigidbody2D.velocity = this.transform.up * speed;
	}

	/// <summary>
	/// Returns the signed turn in degrees from the current up vector to the goal, with the 2D cross
	/// product setting the sign; e.g. up (0,1) and goal direction (-1,0) give acos 0 = 90 and cross
	/// 1, so +90 turns counterclockwise.
	/// </summary>
	float GetTheta() {
		Vector2 pos = this.transform.position;
		Vector2 targetPos = this.target.transform.position;

		Vector2 up = this.transform.up;

		Vector2 target = targetPos - pos;
		float dot = Vector3.Dot (up, target);
		float theta = Acosf (dot / (Length (up) * Length (target)));
		if (up.x * target.y - up.y * target.x < 0) {
			theta = -theta;
		}
		return theta * 180 / Mathf.PI;
	}

	float Length(Vector2 vec) {
		return Mathf.Sqrt(vec.x*vec.x + vec.y*vec.y);
	}

	/// <summary>
	/// Clamping keeps float rounding just past ±1 from making Acos return NaN.
	/// </summary>
	float Acosf(float a) {
		if(a < -1.0f){ a = -1.0f; }
		if(a > 1.0f){ a = 1.0f; }
		return Mathf.Acos(a);
	}

	/// <summary>
	/// Once 0.8 s have passed, speed grows 25 units/s per second up to 40, so starting from 1 it
	/// reaches the cap about 1.56 s later.
	/// </summary>
	void UpdateSpeed() {
		this.currentSpeed += this.addSpeed * Time.deltaTime;
		this.currentSpeed = Mathf.Min (this.currentSpeed, this.maxSpeed);
	}

	void UpdateRot() {
		this.currentMaxRot += this.addMaxRot * Time.deltaTime;
		this.currentMaxRot = Mathf.Min (this.currentMaxRot, this.maxMaxRot);
	}

}
