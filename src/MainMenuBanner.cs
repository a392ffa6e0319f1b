/*
 * Shows the banner image fetched by ConfigLoader at most once per run, and not at all when the
 * stored "Banner" day of the month matches today. The static showed flag keeps the banner closed
 * on later main menu loads.
 */
using UnityEngine;
using System;

public class MainMenuBanner : MonoBehaviour {

	private bool justStart = true;
	public static WWW BannerImageWWW = null;
	public static bool showed;
	void Start () {
		// Only the day of the month is compared, so a stored 5 also matches the 5th of any later
		// month.
		if (DateTime.Now.Day == PlayerPrefsX.GetInt("Banner", 0)) {
			showed = true;
		}
		if (BannerImageWWW == null || showed) {
			CloseBanner();
		}
		else {
			this.GetComponent<UITexture>().mainTexture = BannerImageWWW.texture;
			showed = true;
		}
	}
	public void CloseBanner() {
		this.gameObject.SetActive(false);
	}
	void OnClick() {
		CloseBanner();
		float t = Time.timeSinceLevelLoad;
		Application.OpenURL("fb://page/000000000000000");
		if (Time.timeSinceLevelLoad - t <= 1) {
			Application.OpenURL("https://www.facebook.com/examplestudio");
		}
	}
	public void OnNotShowClick(GameObject toggleObject) {
		// The first call is ignored, so only later toggle changes save or delete the "Banner" day.
		if (justStart) {
			justStart = false;
		}
		else {
			UIToggle toggle = toggleObject.GetComponent<UIToggle>();
			if (toggle.value) {
				PlayerPrefsX.SetInt("Banner", DateTime.Now.Day);
			}
			else {
				PlayerPrefsX.DeleteKey("Banner");
			}
		}
	}
}
