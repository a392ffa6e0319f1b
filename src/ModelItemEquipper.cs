/*
 * Rebuilds the weapon models under each weapon parent when the shown character or its equipped
 * weapon changes. Listeners for player info, slot item and reset messages live from Awake to
 * OnDestroy. SetCharacter, Reset and OnEnable all end in UpdateItem with the character's equipped
 * weapon, and Reset falls back to the account's current character when none was set.
 */
using UnityEngine;

public class ModelItemEquipper : MonoBehaviour {
	public GameObject[] m_WeaponParent;
	[HideInInspector]
	public CharacterStruct m_Character;
	
	void Awake () {
		Messenger.AddListener<CharacterStruct>(Constants.NOTIFICATION_PLAYER_INFO, SetCharacter);
		Messenger.AddListener<Item, AvatarItem>(Constants.NOTIFICATION_PLAYER_SLOT_ITEM, UpdateItem);
		Messenger.AddListener(Constants.NOTIFICATION_PLAYER_SLOT_ITEM_RESET, Reset);
	}
	
	void OnDestroy(){
		Messenger.RemoveListener<CharacterStruct>(Constants.NOTIFICATION_PLAYER_INFO, SetCharacter);
		Messenger.RemoveListener<Item, AvatarItem>(Constants.NOTIFICATION_PLAYER_SLOT_ITEM, UpdateItem);
		Messenger.RemoveListener(Constants.NOTIFICATION_PLAYER_SLOT_ITEM_RESET, Reset);
	}
	
	void OnEnable(){
		Reset();
	}
	
	void UpdateItem(Item itemData, AvatarItem avt){
		// Null and non-weapon items return early and leave the current weapon in place.
		if(itemData == null || itemData.data.Type != "weapon"){
			return;
		}
		for(int i = 0; i < m_WeaponParent.Length; i++){
			GameObject weaponParent = m_WeaponParent[i];
			// Old children are destroyed first, so only the new weapon is left once Unity
			// processes the destroys at the end of the frame.
			foreach(Transform trans in weaponParent.transform){
				Destroy(trans.gameObject);
			}
			GameObject weaponPrefab = Resources.Load("Prefabs/Weapons/" + itemData.data.CharacterClass.ToString() + "/" + itemData.data.Name.Replace(" ", string.Empty)) as GameObject;
			GameObject weaponEffectPrefab = null;
			// Items with 4 or more stars load an effect named after their rarity; lower stars
			// share the Common effect.
			if(itemData.Star >= 4){
				weaponEffectPrefab = Resources.Load("Prefabs/WeaponEffects/" + itemData.data.CharacterClass.ToString() + "/" + itemData.Star.ConvertStarToRarityNoColor()) as GameObject;
			}else{
				weaponEffectPrefab = Resources.Load("Prefabs/WeaponEffects/" + itemData.data.CharacterClass.ToString() + "/Common") as GameObject;
			}
			
			if(weaponPrefab != null){
				GameObject weapon = NGUITools.AddChild(weaponParent, weaponPrefab);
				// The prefab's root position and rotation become the local offset under the
				// parent.
				weapon.transform.localPosition = weaponPrefab.transform.position;
				weapon.transform.localRotation = weaponPrefab.transform.rotation;
				weapon.transform.localScale = weaponPrefab.transform.localScale;
				if(weaponEffectPrefab != null){
					GameObject effect = NGUITools.AddChild(weapon, weaponEffectPrefab);
					effect.transform.localRotation = weaponEffectPrefab.transform.localRotation;
					effect.transform.localPosition = weaponEffectPrefab.transform.localPosition;
					// At exactly 4 stars the effect takes the weapon's mesh.
					if(itemData.Star == 4){
						effect.GetComponent<MeshFilter>().mesh = weapon.GetComponent<MeshFilter>().mesh;
					}
				}
			}else if(weaponEffectPrefab != null){
				GameObject effect = NGUITools.AddChild(weaponParent, weaponEffectPrefab);
				effect.transform.localRotation = weaponEffectPrefab.transform.localRotation;
			}
		}
	}
	
	public void Reset(){
		if(m_Character == null){
			m_Character = Account.Instance.CurrentCharacter;
		}
		UpdateItem(m_Character.Items.CharacterWeaponEquipped, null);	
	}
	
	public void SetCharacter(CharacterStruct character){
		m_Character = character;
		Reset();
	}
}
