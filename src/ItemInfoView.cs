/*
 * Fills a popup panel's children, matched by GameObject name, with details of one equipment item,
 * misc item or avatar item. Every child is switched on while filling, and children whose names
 * match no case are shown without being changed. The item and avatar paths replay a UITweener from
 * its start; the misc path does not. OnClickOut always broadcasts an unselect notification, and it
 * hides the children only if one of the Set methods has run since the last hide.
 */
using System;
using UnityEngine;

public class ItemInfoView : MonoSingleton<ItemInfoView> {

	/// <summary>
	/// Set to true by each Set method and cleared by OnClickOut, so a second click-out will not
	/// hide the children again.
	/// </summary>
	public bool isActive = false;

	/// <summary>
	/// Cached in Awake from this GameObject, so the Set methods that replay it need Awake to have
	/// run first.
	/// </summary>
	private UITweener m_Tween;

		void Awake () {
		m_Tween = GetComponent<UITweener>();
	}
	
	
	public void SetItemInfo (Item ipd) {
		isActive = true;
		
		m_Tween.ResetToBeginning();
		m_Tween.PlayForward();

		
		foreach(Transform child in transform) {
			child.gameObject.SetActive(true);

			switch(child.name) {

				case "lb-item-name": {
					// The "+Level" suffix is added only when Level is above zero, so "Sword" at
					// level 2 becomes "Sword +2" before the rarity formatting by Star is applied.
					child.GetComponent<UILabel>().text = (ipd.data.Name + (ipd.Level > 0 ? " +" + ipd.Level : string.Empty)).DisplayNameWithRarity(ipd.Star);
					break;
				}

				case "sprite-item": {
					child.GetComponent<UISprite>().spriteName = "Equip/" + ipd.data.Type + "/" + (ipd.data.Name.ConvertName());
					break;
				}

				case "lb-info-value": {
					// Each listed type picks its stat caption; for any other type the label keeps
					// whatever text it had.
					switch(ipd.data.Type) {

						case "weapon" : { 
							// Adding 0.5 before the int cast rounds non-negative values to the
							// nearest whole number: 12.5 becomes 13 and 12.4 becomes 12.
							child.GetComponent<UILabel>().text = Localization.Get("Attack:") + " +" + (int)(ipd.GetItemValueByForge(ipd.Level) + 0.5f); 
							break; 
						}

						case "armor" : { 
							child.GetComponent<UILabel>().text = Localization.Get("Defense:") + " +" + (int)(ipd.GetItemValueByForge(ipd.Level) + 0.5f); 
							break; 
						}

						case "amulet" : { 
							child.GetComponent<UILabel>().text = Localization.Get("HP:") + " +" + (int)(ipd.GetItemValueByForge(ipd.Level) + 0.5f); 
							break; 
						}

						case "helmet" : { 
							child.GetComponent<UILabel>().text = Localization.Get("Defense:") + " +" + (int)(ipd.GetItemValueByForge(ipd.Level) + 0.5f); 
							break; 
						}

						case "shoes" : { 
							child.GetComponent<UILabel>().text = Localization.Get("Defense:") + " +" + (int)(ipd.GetItemValueByForge(ipd.Level) + 0.5f); 
							break; 
						}

					}
					break;
				}

				case "lb-info-force" : { 
					// The EXP cap shown is Star times 200, so an item with Star 3 and 50 EXP reads
					// "EXP: 50/600".
					child.GetComponent<UILabel>().text =  "EXP: " + ipd.EXP + "/" + (ipd.Star * 200); 
					break; 
				}

				case "lb-info-effect" : { 
					child.GetComponent<UILabel>().text = Localization.Get("Rarity:") + " " + (ipd.Star.ConvertStarToRarity()); 
					break; 
				}

				case "lb-description" : { 
					child.GetComponent<UILabel>().text = ipd.data.Description; 
					break; 
				}

				case "lb-effect-description1": {
					string effectString = string.Empty;
					// This label shows at most the first three passives. A newline follows index 0
					// and index 1 whether or not another line comes after, so a single passive
					// gives "line\n".
					for(int index = 0; index < 3; index++) {
						if(index >= ipd.Passive.Count) {
							break;
						}
						ItemEffect effect = ipd.Passive[index];
						
						// A level-3 effect is wrapped in an NGUI colour tag that is closed by
						// "[-]"; effects at other levels stay uncoloured.
						if(effect.Level == 3) {
							effectString += "[be00da]";
						}
						
						// Value is a fraction, so 0.15 is shown as "+15% " followed by the effect
						// name.
						effectString += "+" + (effect.Value * 100f) + "% " + effect.Name;
						
						if(effect.Level == 3) {
							effectString += "[-]";
						}
						
						if(index < 2) {
							effectString += "\n";
						}
					}
					child.GetComponent<UILabel>().text = effectString;
					break;
				}
				
				
				case "lb-effect-description2": {
					string effectString = string.Empty;
					// This second label covers passives 3 to 5, and the bound check is offset by 3
					// to match.
					for(int index = 0; index < 3; index++) {
						if(index + 3 >= ipd.Passive.Count) {
							break;
						}
						ItemEffect effect = ipd.Passive[index + 3];
						
						if(effect.Level == 3) {
							effectString += "[be00da]";
						}
						
						effectString += "+" + (effect.Value * 100f) + "% " + effect.Name;
						
						if(effect.Level == 3) {
							effectString += "[-]";
						}
						
						if(index < 2) {
							effectString += "\n";
						}
					}
					child.GetComponent<UILabel>().text = effectString;
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Misc items have no stats, so the value, force, effect and passive labels are blanked and
	/// every star icon is hidden.
	/// </summary>
	public void SetMiscInfo (MiscItem mid) {
		isActive = true;

		
		foreach(Transform child in transform) {
			child.gameObject.SetActive(true);
			
			switch(child.name) {
				
			case "lb-item-name": {
				child.GetComponent<UILabel>().text = (mid.Name.DisplayMiscName());
				break;
			}
				
			case "sprite-item": {
				if(mid.MiscType == "soulstone") {
					// The sprite path is built from the lowercased sprite name with its spaces
					// removed, e.g. "Iron Ore" gives "Consume/Material/ironore". Types other than
					// these two leave the sprite as it was.
					child.GetComponent<UISprite>().spriteName = "Consume/" + mid.SpriteName.ToLower().Replace(" ", string.Empty);
				} else if(mid.MiscType == "material") {
					child.GetComponent<UISprite>().spriteName = "Consume/Material/" + mid.SpriteName.ToLower().Replace(" ", string.Empty);
				}
				break;
			}
			
			case "Stars": {
				foreach(Transform star in child) {
					star.gameObject.SetActive(false);
				}
				break;
			}
				
			case "lb-info-value": {
				child.GetComponent<UILabel>().text = string.Empty;
				break;
			}
				
			case "lb-info-force": {
				child.GetComponent<UILabel>().text = string.Empty;
				break; 
			}
				
			case "lb-info-effect": {
				child.GetComponent<UILabel>().text = string.Empty;
				break; 
			}
				
			case "lb-description": {
				child.GetComponent<UILabel>().text = mid.Description; 
				break; 
			}

			case "lb-effect-description1": { 
				child.GetComponent<UILabel>().text = string.Empty; 
				break; 
			}
				
			case "lb-effect-description2": { 
				child.GetComponent<UILabel>().text = string.Empty; 
				break; 
			}
			}
		}
	}
	
	/// <summary>
	/// Takes the same path as SetItemInfo, but the name is coloured with DisplayNameWithColor(6)
	/// and the description and stat labels are left empty.
	/// </summary>
	public void SetAvatarInfo (AvatarItem avt) {
		isActive = true;
		
		m_Tween.ResetToBeginning();
		m_Tween.PlayForward();
		
		foreach(Transform child in transform) {
			child.gameObject.SetActive(true);
			
			switch(child.name) {
				
			case "lb-item-name": {
				child.GetComponent<UILabel>().text = avt.Name.DisplayNameWithColor(6);
				break;
			}
				
			case "sprite-item": {
				child.GetComponent<UISprite>().spriteName = "Equip/avatar/" + (avt.CharClass.ToString().ConvertName()) + "/" + avt.SpriteName;
				break;
			}

			case "lb-info-value": {
				child.GetComponent<UILabel>().text = string.Empty;
				break;
			}
				
			case "lb-info-force" : { 
				child.GetComponent<UILabel>().text = string.Empty;
				break; 
			}
				
			case "lb-info-effect" : { 
				child.GetComponent<UILabel>().text = string.Empty;
				break; 
			}
				
			case "lb-description" : { 
				child.GetComponent<UILabel>().text = string.Empty;
				break; 
			}
				
			case "lb-effect-description1": {
				string effectString = string.Empty;
				for(int index = 0; index < 3; index++) {
					if(index >= avt.Passive.Count) {
						break;
					}
					AvatarEffect effect = avt.Passive[index];

					// Every avatar passive gets the colour tag, whereas item passives are coloured
					// only at level 3.
					effectString += "[be00da]+" + (effect.Value * 100f) + "% " + effect.Name + "[-]";
					
					if(index < 2) {
						effectString += "\n";
					}
				}
				child.GetComponent<UILabel>().text = effectString;
				break;
			}

			case "lb-effect-description2": {
				string effectString = string.Empty;
				for(int index = 0; index < 3; index++) {
					if(index + 3 >= avt.Passive.Count) {
						break;
					}
					AvatarEffect effect = avt.Passive[index + 3];
					
					effectString += "[be00da]+" + (effect.Value * 100f) + "% " + effect.Name + "[-]";
					
					if(index < 2) {
						effectString += "\n";
					}
				}
				child.GetComponent<UILabel>().text = effectString;
				break;
			}
			}
		}
	}
	
	/// <summary>
	/// The unselect broadcast goes out even when the panel is already hidden.
	/// </summary>
	public void OnClickOut () {
		Messenger.Broadcast(Constants.NOTIFICATION_PLAYER_SLOT_ITEM_UNSELECT);
		if(isActive) {
			foreach(Transform child in transform) {
				child.gameObject.SetActive(false);
			}
			isActive = false;
		}
	}
}
