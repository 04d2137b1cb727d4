/*
 * Main menu: it shows a banner ad, opens the panel in more on Escape, and its button handlers load
 * scene a, open store pages or quit.
 */
using UnityEngine;
using SDK.Api;

public class MenuControl : MonoBehaviour
{
	BannerAdControl bannerAd;

	void Start ()
	{
		Time.timeScale = 1;
		// Every visit to the menu restarts progress at map 1, which GameManager reads on start.
		PlayerPrefs.SetInt ("mapindex", 1);
		bannerAd = new BannerAdControl ();
		bannerAd.showBanner (2);
	}

	void Update ()
	{
		if (Input.GetKeyDown (KeyCode.Escape)) {
			more.SetActive (true);
		}
	}
	public GameObject more;
	public void pl ()
	{
		Application.LoadLevel ("a");
		bannerAd.hideBanner ();
	}

	public void openmore ()
	{
		Application.OpenURL ("https://play.google.com/store/apps/details?id=com.example.moregames");
	}

	public void Close ()
	{
		Application.Quit ();
	}

	public void rate ()
	{
		Application.OpenURL ("https://play.google.com/store/apps/details?id=com.example.rategame");
	}
}
