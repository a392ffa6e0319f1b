/*
 * Loading screen that shows a random localized tip while it loads Global.nextScene asynchronously
 * and fills a progress bar. The static oneTime flag lets only one instance run a load; a second
 * one that starts meanwhile destroys itself. The running instance survives the scene change
 * through DontDestroyOnLoad, then resets oneTime and destroys itself when done.
 */
using UnityEngine;
using System.Collections;
using System;

public class LoadingScene : MonoSingleton<LoadingScene> {
	public UILabel m_lbTip;
	public UIProgressBar m_ProgressBar;
	private AsyncOperation async;
	string[] m_Tips;
	void Start() {
		// The localized tips are one string separated by '~'.
		m_Tips = Localization.Get ("Loading Tips").Split('~');
		if (!oneTime) {
			oneTime = true;
			int randomTip = rnd.Next(m_Tips.Length);
			m_lbTip.text = "Tip: " + m_Tips[randomTip];
			StartCoroutine (Load ());
		} else {
			Destroy (gameObject);
		}
	}
	static System.Random rnd = new System.Random();
	static bool oneTime = false;
	IEnumerator Load() {
		// One frame passes before the collection and the load start.
		yield return 0;
		GC.Collect ();
		// Game scenes other than Arena and Coop load the environment scene first and then add the
		// level scene, each filling half the bar; environment progress 0.6 shows 0.3.
		if (Global.nextScene.Contains ("Game-") && Global.nextScene != "Game-Arena" && Global.nextScene != "Game-Coop") {
			DontDestroyOnLoad (gameObject);
			async = Application.LoadLevelAsync (Global.sceneEnvironment);
			while (!async.isDone) {
				m_ProgressBar.value = async.progress / 2;
				yield return 0;
			}
			async = Application.LoadLevelAdditiveAsync(Global.nextScene);
			while (!async.isDone) {
				m_ProgressBar.value = 0.5f + async.progress / 2;
				yield return 0;
			}
			oneTime = false;
			Destroy (gameObject);
		} else if (Global.nextScene == "Personal") {
			DontDestroyOnLoad (gameObject);
			async = Application.LoadLevelAsync (Global.nextScene);
			while (!async.isDone) {
				m_ProgressBar.value = async.progress * 0.8f;
				yield return 0;
			}
			yield return new WaitForSeconds(0.5f);
			m_ProgressBar.value = 0.85f;
			yield return new WaitForSeconds(0.5f);
			m_ProgressBar.value = 0.95f;
			// Both of these branches hold the screen until another script sets
			// Global.DestroyLoadingImmediate, as MainMenu does after its notice request succeeds.
			while (!Global.DestroyLoadingImmediate) {
				yield return 0;
			}
			m_ProgressBar.value = 1;
			oneTime = false;
			Destroy (gameObject);
		} else {
			DontDestroyOnLoad (gameObject);
			async = Application.LoadLevelAsync (Global.nextScene);
			while (!async.isDone) {
				m_ProgressBar.value = async.progress * 0.9f;
				yield return 0;
			}
			while (!Global.DestroyLoadingImmediate) {
				yield return 0;
			}
			oneTime = false;
			Destroy (gameObject);
		}
	}
}
