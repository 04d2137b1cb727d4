/*
 * Drives one enemy. On start it creates a health bar under the UI root and sets its animation type
 * and health, then moves between run, idle, attack and hit states until its health reaches zero.
 * Type 1 walks toward the player and strikes with a short raycast once within 1.7 units. Any other
 * type walks to a random point near the camera and fires a projectile. Attacks are scheduled with
 * Invoke by name and hit cancels any pending one, while the state-changing methods return early
 * once the enemy is dead.
 */
using UnityEngine;

public class EnemyControl : MonoBehaviour
{

	public Animator _ani;
	/// <summary>
	/// Type 1 strikes with a raycast and any other value shoots. GameManager sets this after
	/// Instantiate, which still comes before Start, so Start sees the spawner's value.
	/// </summary>
	public int index;
	public float speedMove;
	public enum EnemyState
	{
		idle,
		run,
		hit,
		attack,
		die
	}
	public Transform posHp;
	public GameObject hpbar;
	ChangeHp _changehp;
	public GameObject item;
	public GameObject bl;
	public GameObject effhit;
	public Transform checkPos;
	void Start ()
	{
		// The bar is parented under the shared UI root rather than the enemy, so des must destroy
		// it separately; it starts hidden.
		GameObject bar = NGUITools.AddChild (GameManager.Instance.uiroot, hpbar);
		_changehp = bar.GetComponent<ChangeHp> ();
		bar.SetActive (false);
		// Type 1 picks animation blend 0 or 1 at even odds, and blend 1 gets 2 extra health: base
		// 3 plus map 2 gives 5, raised to 7.
		if (index == 1) {
			if (Random.Range (0, 2) == 1) {
				_ani.SetFloat ("type", 1);
				hp += 2;
				_hp = hp;
			} else {
				_ani.SetFloat ("type", 0);
				_hp = hp;
			}

		} else {
			_ani.SetFloat ("type", 2);
			_hp = hp;
		}

		Run ();
	}
	public float hp;
	/// <summary>
	/// Current health, while hp stays the maximum so hit can pass the fraction _hp / hp to the bar.
	/// </summary>
	float _hp;
	void Update ()
	{
		if (enemyState == EnemyState.run) {
			//xoay trái phải
			if (index == 1) {
				// Local right faces +x at rotation 0 and -x at 180 about y, so the Translate below
				// moves toward the target.
				if (transform.position.x < PlayerControl.Instance.transform.position.x) {
					transform.eulerAngles = Vector2.zero;
				} else {
					transform.eulerAngles = new Vector2 (0, 180);
				}
			} else {
				if (transform.position.x < PosMove) {
					transform.eulerAngles = Vector2.zero;

				} else {
					transform.eulerAngles = new Vector2 (0, 180);
				}
			}
			transform.Translate (Vector3.right * Time.smoothDeltaTime * speedMove);
			//kiểm tra khoảng cách để tấn công
			if (index == 1) {
				if (Mathf.Abs (transform.position.x - PlayerControl.Instance.transform.position.x) <= 1.7f) {
					Attack ();
				}
			} else {
				// The arrival tolerance is one frame's step plus 0.1, so the enemy stops at
				// PosMove instead of stepping past it.
				if (Mathf.Abs (transform.position.x - PosMove) <= (Time.smoothDeltaTime * speedMove + 0.1f)) {
					Idle ();
					// Leaving the run state here means this check fires once per arrival.
					Invoke ("Attack", Random.Range (1f, 3f));
				}
			}
		}
		//ap dung thanh mau
		if (_changehp.gameObject.activeInHierarchy) {
			// Maps the anchor through the main camera to screen space, then back into the UI
			// camera's world space.
			_changehp.transform.position = GameManager.Instance.CamUi.ScreenToWorldPoint (Camera.main.WorldToScreenPoint (posHp.position));
		}
	}

	public EnemyState enemyState;
	//di chuyển
	void Idle ()
	{
		if (enemyState == EnemyState.die)
			return;
		enemyState = EnemyState.idle;
		_ani.Play ("idle", 0, 0);
	}

	float PosMove;
	void Run ()
	{
		if (enemyState == EnemyState.die)
			return;
		enemyState = EnemyState.run;
		// Example: enemy at x 10, camera at x 12 and a roll of +3.5 give 13.5, inside the clamp
		// range of 6 to 18.
		PosMove = transform.position.x + Random.Range (-4f, 4f);
		PosMove = Mathf.Clamp (PosMove, Camera.main.transform.position.x - 6f, Camera.main.transform.position.x + 6f);
		_ani.Play ("run", 0, 0);
	}
	void checkAttack ()
	{
		if (index == 1) {
			// Casts from the enemy toward checkPos for exactly that distance against layer 9 only;
			// a hit damages the player and spawns the hit effect at the contact point.
			RaycastHit2D hitInfo = Physics2D.Raycast (transform.position, checkPos.position - transform.position, Vector3.Distance (transform.position, checkPos.position), 1 << 9);
			if (hitInfo.collider != null) {
				PlayerControl.Instance.hit ();
				Instantiate (effhit, hitInfo.point, transform.rotation);
			}
		} else {
			GameObject bullet = Instantiate (bl, checkPos.position, Quaternion.identity);
			// The projectile moves 5 units per second along the facing direction.
			bullet.GetComponent<Rigidbody2D> ().velocity = transform.right * 5;
		}
	}
	//tấn công
	void Attack ()
	{
		if (enemyState == EnemyState.die)
			return;
		AudioControl.Instance.OpenSound ("enattack1");
		if (transform.position.x < PlayerControl.Instance.transform.position.x) {
			transform.eulerAngles = Vector2.zero;
		} else {
			transform.eulerAngles = new Vector2 (0, 180);
		}
		if (index == 1) {
			// The player may have moved during the idle delay, so type 1 chases again instead of
			// attacking out of reach.
			if (Mathf.Abs (transform.position.x - PlayerControl.Instance.transform.position.x) >= 1.7f) {
				Run ();
			} else {
				enemyState = EnemyState.attack;
				_ani.Play ("attack" + index.ToString (), 0, 0);
			}
		} else {
			enemyState = EnemyState.attack;
			_ani.Play ("attack" + index.ToString (), 0, 0);
		}
	}
	//sau tacn công
	void OutAttack ()
	{
		if (enemyState == EnemyState.die)
			return;
		// One chance in four: pause, then attack after 0.5 to 1 seconds; otherwise pick a new run
		// target.
		if (Random.Range (0, 4) == 0) {
			Idle ();
			Invoke ("Attack", Random.Range (0.5f, 1f));
		} else {
			Run ();
		}
	}
	//nhan don danh
	public void hit ()
	{
		// Stops a scheduled attack so the hit reaction takes over.
		CancelInvoke ("Attack");
		_changehp.transform.position = GameManager.Instance.CamUi.ScreenToWorldPoint (Camera.main.WorldToScreenPoint (posHp.position));
		_hp = _hp - 1;
		_changehp.visible (_hp / hp);
		AudioControl.Instance.OpenSound ("plhit1");
		// The die guard makes death, the kill report to GameManager and the one-in-four item drop
		// happen once per enemy even if hits keep arriving.
		if (enemyState != EnemyState.die) {
			if (_hp <= 0) {
				enemyState = EnemyState.die;
				_ani.Play ("die", 0, 0);
				gameObject.layer = LayerMask.NameToLayer ("nothing");
				GameManager.Instance.CheckEnemy ();
				AudioControl.Instance.OpenSound ("enemyDie");
				if (Random.Range (0, 4) == 0) {
					Instantiate (item, transform.position, Quaternion.identity);
				}
			} else {				
				enemyState = EnemyState.hit;
				_ani.Play ("hit", 0, 0);
			}
		}
	}
	/// <summary>
	/// Removes both the enemy and its separately parented health bar.
	/// </summary>
	void des ()
	{
		Destroy (_changehp.gameObject);
		Destroy (gameObject);
	}
	//sau don danh
	void OutHit ()
	{
		if (enemyState == EnemyState.die)
			return;
		if (transform.position.x < PlayerControl.Instance.transform.position.x) {
			transform.eulerAngles = Vector2.zero;
		} else {
			transform.eulerAngles = new Vector2 (0, 180);
		}
		// Type 1 within reach, and every other type, flips a coin between attacking now and
		// attacking after 0.2 to 0.8 seconds; type 1 out of reach runs again.
		if (index == 1) {
			if (Mathf.Abs (transform.position.x - PlayerControl.Instance.transform.position.x) <= 1.7f) {
				if (Random.Range (0, 2) == 1) {
					Attack ();
				} else {
					Idle ();
					Invoke ("Attack", Random.Range (0.2f, 0.8f));
				}
			} else {
				Run ();
			}
		} else {
			if (Random.Range (0, 2) == 1) {
				Attack ();
			} else {
				Idle ();
				Invoke ("Attack", Random.Range (0.2f, 0.8f));
			}
		}
	}
}
