/*
 * Forwards a click to the evolution panel's material purchase for this button's slot.
 */
using UnityEngine;

public class ButtonBuyMaterial : MonoBehaviour {

	/// <summary>
	/// Index into the evolution panel's material slots, the same index as the matching icon in
	/// m_MaterialIcons.
	/// </summary>
	public int order;
		
	void OnClick () {
		MonoSingleton<EvolutionPanel>.Instance.BuyMaterials(order);
	}
}
