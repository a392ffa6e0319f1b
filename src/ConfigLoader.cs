/*
 * Loads the game's binary config tables at startup and hands them to the static model classes.
 * Start shows the loading HUD and runs DownloadFilesOrReadContent. That coroutine waits for
 * ServerHelper's shared request flag and fetches a JSON manifest, then checks the game version.
 * For each listed file it reads the local copy when its MD5 matches and downloads it otherwise. It
 * then fetches an optional banner image and calls back with a dictionary keyed by file name. On a
 * failure the callback gets a null dictionary and an error string, and Start offers a retry
 * through an alert.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Kernys.Bson;
using System.Collections;
using System;

public class ConfigLoader : MonoBehaviour {
	void Start() {
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.targetFrameRate = 60;
		MonoSingleton<LoadingHUD>.Instance.showHUD();
		// On error the alert's action reruns Start and sends "Start" to LoginLogic. On success the
		// manifest must have listed every file read below, because the dictionary indexer throws
		// on a missing key.
		StartCoroutine (DownloadFilesOrReadContent (delegate(Dictionary<string, BSONObject> bsonFiles, string error) {
			MonoSingleton<LoadingHUD>.Instance.hideHUD();
			if (error != null) {
				Messenger.Broadcast<string, System.Action> (Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, Localization.Get ("Connection to server failed"), delegate() { Start(); GetComponent<LoginLogic>().SendMessage("Start"); });
				return;
			}
			ModelCharacter.AllCharacterConfigs = bsonFiles["character_class_info.bin"];
			ModelCharacter.CharacterExpArray = bsonFiles["character_class_level.bin"];
			ModelSkill.AllActiveSkillConfigs = (BSONArray)(bsonFiles["skills_info.bin"]["active_skills"]);
			ModelSkill.AllPassiveSkillConfigs = (BSONArray)(bsonFiles["skills_info.bin"]["passive_skills"]);
			ModelItem.AllItemConfigs = bsonFiles["item_type.bin"];
			ModelItem.LoadItemData();
			ModelEnemy.AllEnemyConfigs = bsonFiles["enemy.bin"];
			ModelEnemy.AllBossConfigs = bsonFiles["boss.bin"];
			ModelScene.AllSceneConfigs = bsonFiles["scene.bin"];
			ModelItemInGame.PopulateItemInGame(bsonFiles["item_ingame.bin"]);
			// all_items.bin holds several named arrays; soul_stone is read from its first element
			// as a single object.
			ModelQuest.PopulateQuestTypes((BSONArray)bsonFiles["all_items.bin"]["quest"]);
			ModelDailyQuest.PopulateDailyQuestTypes((BSONArray)bsonFiles["all_items.bin"]["daily_quest"]);
			ModelLoginGift.PopulateLoginGift((BSONArray)bsonFiles["all_items.bin"]["login_gift"]);
			ModelMiscItem.PopulateAllMaterial((BSONArray)bsonFiles["all_items.bin"]["material"]);
			ModelMiscItem.PopulateSoulStone((BSONObject)bsonFiles["all_items.bin"]["soul_stone"][0]);
			ModelBossStage.AllBossStageConfig = bsonFiles["boss_stage.bin"];
		}));
	}
	public IEnumerator DownloadFilesOrReadContent(System.Action<Dictionary<string, BSONObject>, string> callback) {
		// m_IsRequesting works as a shared busy flag: the coroutine waits one frame at a time
		// until it is clear, then claims it. The error paths below set ForceStopRequesting rather
		// than clearing the flag here.
		while (MonoSingleton<ServerHelper>.Instance.m_IsRequesting) {
			yield return null;
		}
		MonoSingleton<ServerHelper>.Instance.m_IsRequesting = true;
		string baseUrl = Constants.SERVER_URL + "/" ;
		Dictionary<string, BSONObject> bsonFiles = new Dictionary<string, BSONObject>();
		List<string> fileToBeDownloaded = new List<string>();
		WWW configFileWWW = new WWW(baseUrl + "_config_files");
		MonoSingleton<LoadingHUD>.Instance.setText (Localization.Get ("Check data version..."));
		while (!configFileWWW.isDone) {
			yield return null;
		}
		if (configFileWWW.error != null) {
			callback(null, configFileWWW.error);
			MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
			yield break;
		}
		// The manifest gives game_version, event data and a settings list with a url and an md5
		// for each file.
		JSONObject configFilesJSON = new JSONObject(configFileWWW.text, -2, false, false);
		int gameVersion = (int)configFilesJSON["game_version"].f;
		// A server version newer than Constants.GAME_VERSION stops loading entirely, and the alert
		// sends the player to the store page and quits.
		if (gameVersion > Constants.GAME_VERSION) {
			MonoSingleton<LoadingHUD>.Instance.hideHUD();
			MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
			Messenger.Broadcast<string, System.Action>(Constants.NOTIFICATION_SHOW_ALERT_NOTICE_CALLBACK, 
			                                           Constants.STRING_NEW_VERSION, 
			                                           delegate() {
				Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.game.hellgate");
				Application.Quit();
			});
			yield break;
		}
		ModelEvent.PopulateEvent(configFilesJSON["event"]);
		foreach (JSONObject fileJSON in configFilesJSON["settings"].list) {
			string filename = fileJSON["url"].str;
			string fileMD5 = fileJSON["md5"].str;
			// Each name is checked before any path is built from it, so a manifest entry that
			// resolves outside the persistent data folder aborts the whole load.
			if (!IsInPersistentDataPath(filename)) {
				callback(null, "Invalid config file name: " + filename);
				MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
				yield break;
			}
			// Missing files are queued for download; present files are hashed, and only a copy
			// whose hash equals the manifest's is loaded from disk.
			if(!File.Exists(Path.Combine(Application.persistentDataPath, filename))) {
				fileToBeDownloaded.Add(filename);
			}
			else {
				string localFileMD5 = Utils.Md5File(filename);
				if (localFileMD5 != fileMD5) {
					Debug.LogWarning(filename + " " + localFileMD5 + " " + fileMD5);
					fileToBeDownloaded.Add(filename);
				}
				else {
					bsonFiles.Add(filename, SimpleBSON.Load(Utils.GetPersistentDataFromFile(filename)));
				}
			}
		}
		
		for (int i = 0; i < fileToBeDownloaded.Count; i++) {
			string fullPersistentPath = Path.Combine(Application.persistentDataPath, fileToBeDownloaded[i]);
			WWW download = new WWW(baseUrl + fileToBeDownloaded[i]);
			// The index starts at 0, so the first of three downloads shows "Download 0\3".
			MonoSingleton<LoadingHUD>.Instance.setText ("Download " + i + "\\" + fileToBeDownloaded.Count);
			while (!download.isDone) {
				yield return null;
			}
			if (download.error != null) {
				callback(null, download.error);
				MonoSingleton<ServerHelper>.Instance.ForceStopRequesting = true;
				yield break;
			}
			// The bytes are saved before parsing, so if their hash matches the manifest, the next
			// launch loads them from disk instead.
			File.WriteAllBytes(fullPersistentPath, download.bytes);
			bsonFiles.Add(fileToBeDownloaded[i], SimpleBSON.Load(download.bytes));
		}
		// A failed banner request is not fatal: BannerImageWWW is set only on success, and
		// MainMenuBanner treats null as no banner.
		WWW www = new WWW(Constants.SERVER_URL + "/banner.jpg");
		while (!www.isDone) {
			yield return null;
		}
		if (www.error == null) {
			MainMenuBanner.BannerImageWWW = www;
		}
		// The callback runs before the busy flag is released.
		callback (bsonFiles, null);
		MonoSingleton<ServerHelper>.Instance.m_IsRequesting = false;
	}
	/// <summary>
	/// Resolves the combined path and accepts it only if it still starts with the persistent
	/// folder. For example, "../x.bin" resolves to the parent folder and returns false, and a
	/// rooted name replaces the base in Path.Combine and fails the prefix test. The trailing
	/// separator keeps a sibling folder such as "dataX" from matching the prefix "data".
	/// </summary>
	private static bool IsInPersistentDataPath(string filename) {
		if (string.IsNullOrEmpty(filename)) {
			return false;
		}
		string basePath = Path.GetFullPath(Application.persistentDataPath);
		if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString())) {
			basePath += Path.DirectorySeparatorChar;
		}
		string fullPath = Path.GetFullPath(Path.Combine(basePath, filename));
		return fullPath.StartsWith(basePath, StringComparison.Ordinal);
	}
}
