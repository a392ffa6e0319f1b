/*
 * Runs one party ally in a co-op battle. Its stats, skills, passives and equipment all come from
 * the ModelAlly entry picked by its party order index. Awake marks the character as an ally and
 * adds a trigger that points back to it. Start adds a stacked HP avatar and a pooled name tag to
 * the UI. Damage rolls, HP labels, death and item pickups are overrides of the Player base class.
 * The order index must be set before any of these model lookups run, since each one reads
 * ModelAlly.Instance.Allies at that index.
 */
using UnityEngine;
using System.Collections;

public class AllyPlayer : Player
{
    protected AllyHpBar m_HealthBar;
    protected AIChaos m_Chaos;

    //The order of the player in the party
    protected int m_OrderIndex;
    /// <summary>
    /// This property can only be set. The index picks both the ally's model entry and the avatar's
    /// vertical slot in the UI.
    /// </summary>
    public int OrderIndex
    {
        set { m_OrderIndex = value; }
    }

    protected override void _Awake()
    {
        base._Awake();
        m_CharType = CharType.Ally;
        m_Chaos = GetComponent<AIChaos>();
        gameObject.AddComponent<PlayerTrigger>().m_Player = this;
    }

    protected override void _Start()
    {
        base._Start();
        //Create avatar
        GameObject avatarPrefab = Resources.Load("Prefabs/UI/AllyAvatar") as GameObject;
        // The avatar is placed under the co-op character anchor.
        m_HealthBar = NGUITools.AddChild(MonoSingleton<CoopManager>.Instance.m_CharAnchor, avatarPrefab).GetComponent<AllyHpBar>();
        m_HealthBar.SetAvatar(CharClass);
        // Each party slot moves the avatar 100 units below the prefab's own position, so index 2
        // sits 200 units lower.
        m_HealthBar.transform.localPosition = new Vector3(avatarPrefab.transform.localPosition.x, avatarPrefab.transform.localPosition.y - m_OrderIndex * 100, avatarPrefab.transform.localPosition.z);
        // The position tween moves the avatar between its slot and a point 3 units above it.
        m_HealthBar.GetComponent<TweenPosition>().from = m_HealthBar.transform.localPosition;
        m_HealthBar.GetComponent<TweenPosition>().to = new Vector3(m_HealthBar.transform.localPosition.x, m_HealthBar.transform.localPosition.y + 3f, m_HealthBar.transform.localPosition.z);
		
		AllyNameTag tag = PoolManager.Spawn("AllyNameTag").GetComponent<AllyNameTag>();
		// The tag is placed at the head position and shows the name from this ally's model entry.
		tag.SetName(m_HeadPos, ModelAlly.Instance.Allies[m_OrderIndex].Name);
		tag.SetParent(MonoSingleton<DamageLabelSystem>.Instance.m_Container);
    }

    public override int CalculateDamage()
    {
        float damage = RawDamage;
        // The skill damage multiplier counts only while the character is in the Skill or
        // AfterSkill state.
        if (CState == CharState.Skill || CState == CharState.AfterSkill)
        {
            damage *= m_CurSkillData.DamageMult;
        }

        // The crit chance adds the config rate to the passive bonus, so 0.1 plus 0.05 gives a 15%
        // chance. The multiplier is summed the same way. m_IsCrit keeps the result of this roll.
        if (Random.Range(0f, 1f) < GetSetting().CritRate + m_Passive.CritRate)
        {
            damage *= GetSetting().CritMult + m_Passive.CritDamage;
            m_IsCrit = true;
        }
        else
        {
            m_IsCrit = false;
        }

        // The integer Random.Range leaves out its upper bound, so values 0 to 49 play the first
        // slash sound, which is half the cases.
        if (Random.Range(0, 100) < 50)
            m_WeaponAudio.PlayOneShot(Sound.audioSlash1);
        else
            m_WeaponAudio.PlayOneShot(Sound.audioSlash2);

        // Adding 0.5 before the cast rounds non-negative damage to the nearest integer, so 12.6
        // becomes 13.
        return (int)(damage + 0.5f);
    }

    public override void HPChange(int factor)
    {
        UpdateHpBar();

        // A negative factor is damage and is shown in red. Zero shows a green miss label, and a
        // positive value shows a green heal.
        if (factor < 0)
        {
            MonoSingleton<DamageLabelSystem>.Instance.GenerateLabel("[ff0000]" + (-factor) + "[-]", transform.position, 1f);
        }
        else if (factor == 0)
        {
            MonoSingleton<DamageLabelSystem>.Instance.GenerateLabel("[7fff00]miss[-]", m_Transform.localPosition, 1f);
        }
        else
        {
            MonoSingleton<DamageLabelSystem>.Instance.GenerateLabel("[7fff00]+" + factor + "[-]", m_Transform.localPosition, 1f);
        }
    }

    public override void UpdateHpBar()
    {
        m_HealthBar.Adjust((float)CurrentHP / (float)MaxHP);
    }

    /// <summary>
    /// Allies have no MP bar, so this override does nothing.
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
        if (Slide.isPlaying)
        {
            Slide.Stop();
            Slide.Clear();
        }
        // After a 0.5 second wait, the co-op manager is asked to run enemy detection again.
        StartCoroutine(NoNeedToFightAnymore());
    }

    protected IEnumerator NoNeedToFightAnymore()
    {
        yield return new WaitForSeconds(0.5f);
        MonoSingleton<CoopManager>.Instance.EnemyDetectPlayer();
    }

    protected override void BreakEffect()
    {
        MonoSingleton<DamageLabelSystem>.Instance.GenerateLabel("[ff0000]BREAK[-]", CurrentPosition, 1f);
    }

    public override PlayerData GetSetting()
    {
        return ModelAlly.Instance.Allies[m_OrderIndex].Character.CurrentConfig;
    }

    public override ModelSkill GetDataSkills()
    {
        return ModelAlly.Instance.Allies[m_OrderIndex].Skills;
    }

    protected override void LoadPassive()
    {
        // A new PassiveSetting is built on each call. Skill passives load first and the item
        // passives are reset. Then six equipped items are added before CalculateValue combines
        // them all.
        m_Passive = new PassiveSetting();
        m_Passive.LoadPassive(ModelAlly.Instance.Allies[m_OrderIndex].Skills.CharacterPassiveSkills);
        m_Passive.ResetItemPassive();
        m_Passive.LoadItemPassive(ModelAlly.Instance.Allies[m_OrderIndex].Items.CharacterWeaponEquipped);
        m_Passive.LoadItemPassive(ModelAlly.Instance.Allies[m_OrderIndex].Items.CharacterAmuletEquipped);
        m_Passive.LoadItemPassive(ModelAlly.Instance.Allies[m_OrderIndex].Items.CharacterArmorEquipped);
        m_Passive.LoadItemPassive(ModelAlly.Instance.Allies[m_OrderIndex].Items.CharacterHelmetEquipped);
        m_Passive.LoadItemPassive(ModelAlly.Instance.Allies[m_OrderIndex].Items.CharacterShoesEquipped);
        m_Passive.LoadItemPassive(ModelAlly.Instance.Allies[m_OrderIndex].Items.CharacterAvatarEquipped);
        m_Passive.CalculateValue();
    }

    protected override Item GetItem(string type)
    {
        switch (type)
        {
            case "weapon":
                {
                    return ModelAlly.Instance.Allies[m_OrderIndex].Items.CharacterWeaponEquipped;
                }
            case "armor":
                {
                    return ModelAlly.Instance.Allies[m_OrderIndex].Items.CharacterArmorEquipped;
                }
            case "amulet":
                {
                    return ModelAlly.Instance.Allies[m_OrderIndex].Items.CharacterAmuletEquipped;
                }
            case "helmet":
                {
                    return ModelAlly.Instance.Allies[m_OrderIndex].Items.CharacterHelmetEquipped;
                }
            case "shoes":
                {
                    return ModelAlly.Instance.Allies[m_OrderIndex].Items.CharacterShoesEquipped;
                }
        }
        // Any other type string returns null. The avatar slot is not reachable through this
        // method.
        return null;
    }

    protected override void LoadAvatar()
    {
        m_Skin.GetComponent<PlayerAvatarLoader>().LoadAvatar(ModelAlly.Instance.Allies[m_OrderIndex].Items.CharacterAvatarEquipped);
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        // Pickups count only while the ally is alive.
        if (other != null && CState != CharState.Dead)
        {
            if (other.CompareTag("Item"))
            {
                // The item is taken off the manager's list and then despawned, whatever its name.
                // Names with no case still vanish without any effect.
                MonoSingleton<ItemManager>.Instance.itemsList.Remove(other.transform);
                switch (other.gameObject.name)
                {
                    case "HP":
                        {
                            // Healing is negative damage worth a percentage of MaxHP, using
                            // integer maths. An indicator of 20 with MaxHP 550 gives 20*550/100 =
                            // 110.
                            ApplyDamage(-(ModelItemInGame.ItemIndicator[other.name] * MaxHP / 100));
                            StartCoroutine(PlayHealEffect(2f));
                            break;
                        }
                    case "SP":
                        {
                            // MP is restored the same way, as a percentage of MaxMP, and a yellow
                            // circle animation plays.
                            ReduceMP(-(ModelItemInGame.ItemIndicator[other.name] * MaxMP / 100));
                            Circle.SetColor(Color.yellow);
                            Circle.StartAnimation();
                            break;
                        }
                    case "ChaosStone":
                        {
                            m_Chaos.AbsorbChaosPower(ModelItemInGame.ItemIndicator[other.name]);
                            break;
                        } 
                }
                PoolManager.Despawn(other.gameObject);
            }
        }

    }

}
