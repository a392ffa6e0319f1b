/*
 * Clicking hides the open-box object held by the bag singleton.
 */
using UnityEngine;

public class OpenBoxDisable : MonoBehaviour {

	void OnClick() {
		MonoSingleton<BagSys>.Instance.m_OpenBox.SetActive(false);
	}
}
