/*
 * Binds up to five skill buttons to the current character's equipped skills. Every frame it shows
 * each button's overlay from the player's skill system. Start sets the sprites and hides unused
 * slots. Update shows the overlay while a cooldown runs or mana is short, and it replays a tween
 * when a cooldown ends.
 */
using UnityEngine;

public class PlayerSkillController : MonoSingleton<PlayerSkillController>
{
	public Player m_Player;
	public PlayerSkillSystem m_System;
	public SkillButton[] m_SkillButtons;
	private UISprite[] m_DisableBtns;
	private float[] m_PreviousCD;
	
	void Start ()
	{
		m_Player = MonoSingleton<GameScene>.Instance.getPlayer;
		m_System = m_Player.GetComponent<PlayerSkillSystem>();
		m_DisableBtns = new UISprite[Account.Instance.CurrentCharacter.Skills.EquippedSkillOrder.Count];
		m_PreviousCD = new float[Account.Instance.CurrentCharacter.Skills.EquippedSkillOrder.Count];
		// This assumes m_SkillButtons has at least five entries. Slots past the equipped count are
		// hidden.
		for(int i = 0; i < 5; i++)
		{
			if(i < Account.Instance.CurrentCharacter.Skills.EquippedSkillOrder.Count)
			{
				m_SkillButtons[i].m_Sprite.spriteName = "Active/" + Account.Instance.CurrentCharacter.ClassType.ToString().ToLower() + "/" + Extensions.ConvertName(Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[Account.Instance.CurrentCharacter.Skills.EquippedSkillOrder[i]].SpriteName);
				m_DisableBtns[i] = m_SkillButtons[i].transform.FindChild("Disable").GetComponent<UISprite>();
				// The overlay uses the same sprite path with a -cd suffix and starts hidden.
				m_DisableBtns[i].spriteName = "Active/" + Account.Instance.CurrentCharacter.ClassType.ToString().ToLower() + "/" + Extensions.ConvertName(Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[Account.Instance.CurrentCharacter.Skills.EquippedSkillOrder[i]].SpriteName) + "-cd";
				m_DisableBtns[i].gameObject.SetActive(false);
				m_PreviousCD[i] = 0;
			}
			else
			{
				m_SkillButtons[i].gameObject.SetActive(false);
			}
		}
	}

	void Update ()
	{
		for(int i = 0; i < Account.Instance.CurrentCharacter.Skills.EquippedSkillOrder.Count; i++)
		{
			if(m_System.m_CdTime[i] > 0)
			{
				// Fill is the remaining time over the full cooldown: 3 left of 12 gives 0.25.
				// m_PreviousCD records that a cooldown was seen.
				m_DisableBtns[i].fillAmount = (m_System.m_CdTime[i]) / Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[Account.Instance.CurrentCharacter.Skills.EquippedSkillOrder[i]].SkillCooldown;
				m_DisableBtns[i].gameObject.SetActive(true);
				m_PreviousCD[i] = m_System.m_CdTime[i];
			}
			else if(!m_Player.CheckSkillEnable(Account.Instance.CurrentCharacter.Skills.CharacterActiveSkills[Account.Instance.CurrentCharacter.Skills.EquippedSkillOrder[i]].MPCost))
			{
				// Here the skill is off cooldown but CheckSkillEnable fails for its MP cost, so
				// the overlay shows fully filled. Values are written only when they change.
				if(m_DisableBtns[i].fillAmount < 1)
				{
					m_DisableBtns[i].fillAmount = 1;
				}
				if(!m_DisableBtns[i].gameObject.activeSelf)
				{
					m_DisableBtns[i].gameObject.SetActive(true);
				}
			}
			else if(m_DisableBtns[i].gameObject.activeSelf)
			{
				// Once the skill is usable again, the tween replays only if a cooldown was
				// recorded, so recovering from low mana alone plays nothing.
				m_DisableBtns[i].gameObject.SetActive(false);
				if(m_PreviousCD[i] > 0)
				{
					m_PreviousCD[i] = 0;
					m_SkillButtons[i].m_Tween.ResetToBeginning();
					m_SkillButtons[i].m_Tween.PlayForward();
				}
			}
		}
	}

	public void UseSkill(int index)
	{
		m_System.PrepareSkill(index);
	}

	public void ResetAllCooldown()
	{
		for(int i = 0; i < Account.Instance.CurrentCharacter.Skills.EquippedSkillOrder.Count; i++)
		{
			// Zeroing each slot lets the next Update treat every equipped skill as off cooldown
			// and replay its tween.
			m_System.m_CdTime[i] = 0;
		}
	}

}
