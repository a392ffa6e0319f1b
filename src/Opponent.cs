/*
 * An AI rival built on Player that fights the scene's player, taking its stats, skills, passives
 * and equipment from ModelOpponent. _Start wires the EnemyTrigger and creates an HP bar under the
 * scene's bar anchor. HPChange shows damage labels and drains the target, and Die ends the match
 * as a win. Pickups touched by its trigger heal it, restore MP or add chaos power.
 */
using UnityEngine;
using System.Collections.Generic;

public class Opponent : Player
{
	protected OpponentHpBar m_HealthBar;
	protected AIChaos m_Chaos;
	protected Player m_Target;
	protected EnemyTrigger m_Trigger;
	public ParticleSystem m_AniSlash;
	public Player Target { get { return m_Target; } }
	
	protected override void _Awake()
	{
		base._Awake();
		
		m_CharType = CharType.Opponent;
		m_Chaos = this.GetComponent<AIChaos>();
		if (weapon != null)
		{
			weapon.tag = "EnemyWeapon";
		}
	
		TargetTag = "Player";
	}
	
	protected override void _Start()
	{
		base._Start();
		
		m_Target = MonoSingleton<GameScene>.Instance.getPlayer;
		m_Trigger = this.GetComponent<EnemyTrigger>();
		m_Trigger.player = m_Target;
		m_Trigger.user = this;
		
		GameObject avatarPrefab = Resources.Load("Prefabs/UI/OpponentAvatar") as GameObject;
		var healthBar = NGUITools.AddChild(MonoSingleton<GameScene>.Instance.m_BarAnchor, 
									avatarPrefab).GetComponent<OpponentHpBar>();
		healthBar.SetOpp(ModelOpponent.Instance.Opponent.Name, CharClass);
		healthBar.transform.localPosition = avatarPrefab.transform.localPosition;
		m_HealthBar = healthBar;
	}

    public override void Break(Vector3 AttackerPos)
    {
        // A break succeeds only with the target player's BreakRate as its probability.
        if (UnityEngine.Random.Range(0f, 1f) < m_Target.BreakRate)
        {
            base.Break( AttackerPos);
        }
    }

    /// <summary>
    /// Empty, so breaks show no effect.
    /// </summary>
    protected override void BreakEffect()
    {
    }

	public override int CalculateDamage()
	{		
		float dmg = this.RawDamage;
		// The skill multiplier applies only during Skill or AfterSkill.
		if (this.CState == CharState.Skill || this.CState == CharState.AfterSkill)
		{
			dmg *= this.m_CurSkillData.DamageMult;
		}
		
		// Crit chance and multiplier add passive bonuses. For example, CritRate 0.1 plus a passive
		// 0.05 gives a 15% chance.
		if (UnityEngine.Random.Range(0f,1f) < GetSetting().CritRate + m_Passive.CritRate)
		{
			dmg *= GetSetting().CritMult + m_Passive.CritDamage;
		}
		// An integer roll of 0 to 99 splits evenly between the two slash sounds.
		if (UnityEngine.Random.Range(0, 100) < 50)
		{
		   m_WeaponAudio.PlayOneShot(Sound.audioSlash1);
		}
		else 
		{
		   m_WeaponAudio.PlayOneShot(Sound.audioSlash2);
		}

		return (int)(dmg + 0.5f);
	}
	
	protected override void DealDamage()
	{
		if (m_Target != null && m_Target.CState != CharState.Dead)
		{
			float sqrDistance = (m_Target.m_Transform.localPosition - m_Transform.localPosition).sqrMagnitude;
			
			// A squared distance of 10 means a reach of about 3.16 units.
			if (sqrDistance <= 10)
			{
				float angle = Vector3.Angle(m_Target.m_Transform.localPosition - m_Transform.localPosition, m_Transform.forward);
				
				// The cone widens by 10 degrees per m_AtkOrder; order 2 allows up to 80.
				if (angle < 60 + m_AtkOrder * 10)
				{
					m_Target.ApplyDamage(CalculateDamage());
					
					m_Target.Break(m_Transform.localPosition);
				}
			}
		}
	}
	
	/// <summary>
	/// A negative factor means damage, a positive one healing and zero a miss. Crit labels are gold
	/// and follow the player's m_IsCrit.
	/// </summary>
	public override void HPChange(int factor)
	{
		UpdateHpBar();
		if (factor < 0)
		{
			if (Target.m_IsCrit)
				MonoSingleton<DamageLabelSystem>.Instance.GenerateLabel("[ffd700]" + -factor + "[-]", CurrentPosition, 1.25f);
			else
				MonoSingleton<DamageLabelSystem>.Instance.GenerateLabel(string.Empty + -factor, m_Transform.localPosition, 1f);
			
			m_AniSlash.Play();
			m_Target.Drain(-factor);
			
		}
		else if (factor > 0)
		{
			MonoSingleton<DamageLabelSystem>.Instance.GenerateLabel("[33ff00]+" + factor + "[-]", CurrentPosition, 1f);
		}
		else
		{
			MonoSingleton<DamageLabelSystem>.Instance.GenerateLabel("miss", m_Transform.localPosition, 1f);
		}
	}
	
	public override void UpdateHpBar()
	{
		// The cast avoids integer division: 30 of 120 HP gives 0.25.
		m_HealthBar.Adjust((float)CurrentHP / MaxHP);
	}
	
	/// <summary>
	/// Empty because the opponent has no MP bar.
	/// </summary>
	protected override void UpdateMpBar()
	{
	}
	
	public override void Die()
	{
		SetState(CharState.Dead);
		EnableAttack = false;
		DoAction("die", WrapMode.ClampForever, false);
		m_Audio.PlayOneShot(Sound.audioDie);
		PlayWalkingEffect(false);
		Slide.Stop();
		Slide.Clear();
		
		var gameScene = MonoSingleton<GameScene>.Instance;
		// The opponent's death sets the scene state to Win.
		gameScene.State = GameState.Win;
	}
	
	public override PlayerData GetSetting()
	{
		return ModelOpponent.Instance.Opponent.Character.CurrentConfig;
	}
	
	public override ModelSkill GetDataSkills()
	{
		return ModelOpponent.Instance.Opponent.Skills;
	}
	
	protected override void LoadPassive()
	{
		// Builds fresh passives from skills, clears item passives, adds each equipped item
		// including the avatar, then computes the totals.
		m_Passive = new PassiveSetting();
		m_Passive.LoadPassive(ModelOpponent.Instance.Opponent.Skills.CharacterPassiveSkills);
		m_Passive.ResetItemPassive();
		m_Passive.LoadItemPassive(ModelOpponent.Instance.Opponent.Items.CharacterWeaponEquipped);
        m_Passive.LoadItemPassive(ModelOpponent.Instance.Opponent.Items.CharacterAmuletEquipped);
        m_Passive.LoadItemPassive(ModelOpponent.Instance.Opponent.Items.CharacterArmorEquipped);
        m_Passive.LoadItemPassive(ModelOpponent.Instance.Opponent.Items.CharacterHelmetEquipped);
        m_Passive.LoadItemPassive(ModelOpponent.Instance.Opponent.Items.CharacterShoesEquipped);
        m_Passive.LoadItemPassive(ModelOpponent.Instance.Opponent.Items.CharacterAvatarEquipped);
		m_Passive.CalculateValue();
	}

	/// <summary>
	/// Unknown types return null.
	/// </summary>
	protected override Item GetItem(string type)
	{
		ModelItem items = ModelOpponent.Instance.Opponent.Items;
		switch (type) {
			case "weapon": return items.CharacterWeaponEquipped;
			case "armor": return items.CharacterArmorEquipped;
			case "amulet": return items.CharacterAmuletEquipped;
			case "helmet": return items.CharacterHelmetEquipped;
			case "shoes": return items.CharacterShoesEquipped;
		}
		
		return null;
	}

	protected override void LoadAvatar()
	{
		m_Skin.GetComponent<PlayerAvatarLoader>().LoadAvatar(ModelOpponent.Instance.Opponent.Items.CharacterAvatarEquipped);
	}

	public override bool IsEnable()
	{
		// Inactive while the player is missing or dead.
		if (m_Target == null || m_Target.CState == CharState.Dead)
		{
			return false;
		}

		return base.IsEnable();
	}
	
	protected virtual void OnTriggerEnter(Collider other)
	{	
		if (other == null) return;
		if (CState == CharState.Dead) return;
		if (other.CompareTag("Item"))
		{
			// Removed from the item list before being despawned.
			MonoSingleton<ItemManager>.Instance.itemsList.Remove(other.transform);
			switch (other.gameObject.name)
			{
				case "HP":
					// ItemIndicator is a percentage of MaxHP, and negative damage heals. For
					// example, 20 with MaxHP 500 calls ApplyDamage(-100).
					this.ApplyDamage(-(ModelItemInGame.ItemIndicator[other.name] * MaxHP / 100));
					StartCoroutine(PlayHealEffect(2f));
					break;
				case "SP":
					this.ReduceMP(-(ModelItemInGame.ItemIndicator[other.name] * MaxMP / 100));
					Circle.SetColor(Color.yellow);
					Circle.StartAnimation();
					break;
				case "ChaosStone":
					m_Chaos.AbsorbChaosPower(ModelItemInGame.ItemIndicator[other.name]);
					break;
			}
			PoolManager.Despawn(other.gameObject);
		}
	}
}
