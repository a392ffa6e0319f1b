using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Reuses instances instead of creating and destroying them: one pool of inactive instances per prefab.
/// Prefabs spawned by name are loaded from Resources (enemies under ENEMY_PREFABS, the ally name tag
/// with the UI prefabs).
/// </summary>
public static class PoolManager {
	private static Dictionary<GameObject, List<GameObject>> s_Free = new Dictionary<GameObject, List<GameObject>>();
	private static Dictionary<GameObject, GameObject> s_PrefabOf = new Dictionary<GameObject, GameObject>();

	public static GameObject Spawn(string prefabName) {
		string folder = prefabName == "AllyNameTag" ? "Prefabs/UI/" : Constants.ENEMY_PREFABS;
		return Spawn((GameObject)Resources.Load(folder + prefabName, typeof(GameObject)));
	}

	public static GameObject Spawn(GameObject prefab) {
		List<GameObject> free;
		if (!s_Free.TryGetValue(prefab, out free)) {
			free = new List<GameObject>();
			s_Free.Add(prefab, free);
		}
		// Pooled instances die with their scene; those are skipped.
		while (free.Count > 0) {
			GameObject pooled = free[free.Count - 1];
			free.RemoveAt(free.Count - 1);
			if (pooled != null) {
				pooled.SetActive(true);
				return pooled;
			}
		}
		ForgetDestroyed();
		GameObject go = (GameObject)Object.Instantiate(prefab);
		go.SetActive(true);
		s_PrefabOf.Add(go, prefab);
		return go;
	}

	/// <summary>
	/// Deactivates a spawned instance and keeps it for the next Spawn; anything else is destroyed.
	/// </summary>
	public static void Despawn(GameObject go) {
		GameObject prefab;
		if (!s_PrefabOf.TryGetValue(go, out prefab)) {
			go.SetActive(false);
			Object.Destroy(go);
			return;
		}
		go.SetActive(false);
		List<GameObject> free = s_Free[prefab];
		if (!free.Contains(go)) {
			free.Add(go);
		}
	}

	private static void ForgetDestroyed() {
		List<GameObject> dead = new List<GameObject>();
		foreach (GameObject go in s_PrefabOf.Keys) {
			if (go == null) {
				dead.Add(go);
			}
		}
		foreach (GameObject go in dead) {
			s_PrefabOf.Remove(go);
		}
	}
}
