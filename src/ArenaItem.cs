/*
 * Makes the item's collider a trigger when enabled and removes its BoxCollider when disabled.
 */
using UnityEngine;

public class ArenaItem : MonoBehaviour {
	void OnEnable() {
		collider.isTrigger = true;
	}

	void OnDisable() {
		Destroy(GetComponent<BoxCollider>());
	}
}
