/*
 * Tiles the ground: when the camera nears this piece it spawns one copy 13 units to the right, and
 * it destroys itself once no camera renders it.
 */
using UnityEngine;

public class GroundControl : MonoBehaviour
{
	public GameObject _gr;
	bool isCreate;

	void Start ()
	{
		isCreate = false;
	}

	void Update ()
	{
		if (transform.position.x <= Camera.main.transform.position.x + 1f && !isCreate) {
			Instantiate (_gr, new Vector2 (transform.position.x + 13f, transform.position.y), Quaternion.identity);
			isCreate = true;
		}
	}

	void OnBecameInvisible ()
	{
		Destroy (gameObject);
	}
}
