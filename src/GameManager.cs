/*
 * Runs the level as waves read from a text resource. Go places a trigger 30 units ahead of the
 * player and unlocks the camera. When the player crosses it, readMap locks the camera, reads the
 * wave's enemy count and starts SpawnEnemy. Each dying enemy calls CheckEnemy, which wins the
 * level after the last wave or calls Go for the next one.
 */
using UnityEngine;
using System.Collections;

public class GameManager : MonoBehaviour
{
	public static GameManager Instance;
	public GameObject uiroot;
	public Camera CamUi;
	public int mapindex;
	public int countmap;
	int countOriMap;
	int countEnemy;
	int countOriEn;
	void Awake ()
	{
		Instance = this;
		mapindex = 1;
		countmap = 0;
		countEnemy = 0;
	}

	void Start ()
	{
		Time.timeScale = 1;
		// Replaces the Awake default with the map saved by the menu.
		mapindex = PlayerPrefs.GetInt ("mapindex");
		Go ();
	}

	float PosGo;
	public GameObject goImg;
	void Update ()
	{
		if (!PlayerControl.Instance.isLockCam) {
			if (PlayerControl.Instance.transform.position.x >= PosGo) {
				readMap ();
				goImg.SetActive (false);
			}
		}
	}

	void Go ()
	{
		PosGo = PlayerControl.Instance.transform.position.x + 30;
		goImg.SetActive (true);
		PlayerControl.Instance.isLockCam = false;
	}

	void readMap ()
	{
		PlayerControl.Instance.isLockCam = true;
		if (countmap <= countOriMap) {
			TextAsset mapText = Resources.Load ("map" + mapindex) as TextAsset;
			// The first value is the wave count and value n is wave n's enemy count: for 2,3,5
			// wave 1 spawns 3 and wave 2 spawns 5.
			string[] words = mapText.text.Split (',');
			countOriMap = System.Convert.ToInt32 (words [0]);
			countEnemy = 0;
			countmap++;
			countOriEn = System.Convert.ToInt32 (words [countmap]);
			StartCoroutine (SpawnEnemy ());
		}
	}

	public Transform[] posSpawn;
	public GameObject Ene;

	IEnumerator SpawnEnemy ()
	{
		for (int i = 0; i < countOriEn; i++) {
			yield return new WaitForSeconds (Random.Range (0.2f, 1f));
			GameObject e = Instantiate (Ene);
		
			// Integer Range excludes the top, so only the first two spawn points are used.
			e.transform.position = posSpawn [Random.Range (0, 2)].position;
			// Rolls 1 to 7, and 1 to 5 give type 1, so 5 in 7 are type 1 and 2 in 7 type 2, each
			// with health raised by the map index.
			if (Random.Range (1, 8) < 6) {
				e.GetComponent<EnemyControl> ().index = 1;
				e.GetComponent<EnemyControl> ().hp += mapindex;
			} else {
				e.GetComponent<EnemyControl> ().index = 2;
				e.GetComponent<EnemyControl> ().hp += mapindex;
			}
		}
	}

	public void CheckEnemy ()
	{
		countEnemy++;
		// countEnemy is reset in readMap, so this counts kills in the current wave only.
		if (countEnemy >= countOriEn) {
			if (countmap >= countOriMap) {
				PlayerControl.Instance.winevent ();
			} else {
				Go ();
			}
		}
	}
}
