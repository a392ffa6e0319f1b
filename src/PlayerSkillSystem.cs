using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This skill system is for player and player opponent.
/// 
/// Player will used for Skill, Company, Demon, Ability(Chaos Mode)
/// 
/// Player Opponent use for Skill and Company
/// </summary>
[AddComponentMenu("3War/Systems/PlayerSkillSystem")]
public class PlayerSkillSystem : MonoBehaviour
{
    private const float CAM_ZOOM_TIME_IN = 0.2f;
	private const float CAM_ZOOM_TIME_OUT = 0.1f;
	private const float CAM_DELTA_ZOOM = 2.5f;

    public Transform m_TerminalPoint;

    /// <summary>
    /// The numbers of the character skill also equipped.
    /// </summary>
    [HideInInspector]
    public float[] m_CdTime;
    /// <summary>
    /// Using for skill bar ordering
    /// </summary>
    [HideInInspector]
    public int order;
    
    private PlayerSkillComponent[] m_SkillComps;
    private List<Character> Targets;
	private Player m_User;
	private MovementMotor m_Motor;

    // Calculating the order of the skill to be activated.
    private float m_DelayTime;
	private bool canAffectCamera;
    private float m_OriginalDepthY;
	private int m_Active = -1;
    private string skillName = string.Empty;

    /// <summary>
    /// This variable sets the skill in use for each phase.
    /// </summary>
    /// <remarks>
    /// Set to an index while a skill is in use or -1 if none is.
    /// </remarks>
    private int Active
    {
        set { m_Active = value; }
    }

    /// <summary>
    /// Counts how many times the player used each skill.
    /// </summary>
    /// <remarks>
    /// Cleared on Start.
    /// </remarks>
    public static Dictionary<string,int> SkillUsed = new Dictionary<string,int>();
    
    public void Start ()
    {
        // The static counts are shared by every instance, so each Start clears them for all users.
        SkillUsed.Clear();
		m_User = GetComponent<Player>();
		m_Motor = GetComponent<MovementMotor>();
        if (m_User.CType == CharType.Player || m_User.CType == CharType.Ally)
        {
            // Players and allies share the global enemy list by reference; opponents target only
            // the player.
            Targets = Global.m_Enemies;
            if (m_User.CType == CharType.Player)
            {
                // Only the local player zooms the camera and records skill use.
                canAffectCamera = true;
                //Changing the depth when player get the skill.
                m_OriginalDepthY = Cam.Instance.depthY;
            }
        }
        else
        {
            Targets = new List<Character>();
            Targets.Add(GameScene.Instance.getPlayer);
        }
        m_CdTime = new float[CountEquippedSkills()];
        m_SkillComps = new PlayerSkillComponent[CountEquippedSkills()];
        GenerateSkills();
    }

    /// <summary>
    /// This code generates the cooldown of the number of allocated skills of player.
    /// </summary>
    void GenerateSkills()
    {
		for (int i = 0; i < CountEquippedSkills(); i++) {
			m_CdTime [i] = 0f;
            m_SkillComps [i] = Instantiate(Resources.Load(Constants.SKILL_PREFABS + "Player/" + GetEquippedSkillSetting(i).SpriteName.Replace(" ", string.Empty), typeof(PlayerSkillComponent))) as PlayerSkillComponent;
            m_SkillComps[i].transform.localPosition = Vector3.zero;
            m_SkillComps[i].user = m_User;
			m_SkillComps [i].motor = m_Motor;
			m_SkillComps [i].targets = Targets;
			m_SkillComps [i].TargetObj = m_TerminalPoint;
            m_SkillComps[i].Data = GetEquippedSkillSetting(i);
            m_SkillComps[i].ConfigName();
			m_SkillComps [i].Generate ();
        }
    }

    /// <summary>
    /// Reducing cooldown for each skill.
    /// The cooldown will reset if call the skills.
    /// </summary>
    void Update()
    {
        for (int i = 0; i < CountEquippedSkills(); i++)
        {
            if (m_CdTime[i] > 0)
            {
                m_CdTime[i] -= Time.deltaTime;
                if (m_CdTime[i] <= 0)
                {
                    m_CdTime[i] = 0;
                }
            }
        }
        if (m_DelayTime > 0)
        {
            m_DelayTime -= Time.deltaTime;
        }
        else
        {
            m_DelayTime = 0;
            if (m_User.CState == CharState.PreSkill)
            {
                ActivateSkill(m_Active);
            }
            else if (m_User.CState == CharState.Skill)
            {
                FinishSkill(m_Active);
            }
            else if (m_User.CState == CharState.AfterSkill)
            {
                m_User.SetState(CharState.Idle);
                m_User.EnableController = true;
				m_User.EnableAttack = true;
				m_Motor.freezeRotation = false;
            }
        }
    }

    /// <summary>
    /// This method is for activate skill for canUsing = true, and then set state to PreSkill.
    /// </summary>
    /// <param name="index">Skill index.</param>
    public void PrepareSkill(int index)
    {
        string spriteName = GetEquippedSkillSetting(index).SpriteName;
        if (canAffectCamera)
        {
            // Use is counted on every attempt, even when cost, cooldown or zoom stops the cast.
            if (SkillUsed.ContainsKey(spriteName))
            {
                ++SkillUsed[spriteName];
            }
            else
            {
                SkillUsed.Add(spriteName, 1);
            }
        }
        if (m_User.CheckSkillEnable(GetEquippedSkillSetting(index).MPCost) && m_CdTime[index] <= 0)
        {
            if(canAffectCamera)
            {
                //Is the depthy got changed(or) player is using another skill.
                if(Cam.Instance.depthY < m_OriginalDepthY)
                {
                    return;
                }
                Cam.Instance.smoothTime = CAM_ZOOM_TIME_IN;
                Cam.Instance.depthY -= CAM_DELTA_ZOOM;
            }
            skillName = m_SkillComps[index].m_SkillName;
            // PreSkill lasts as long as the pre animation; the name goes through ConvertName here
            // but not in DoAction below.
            m_DelayTime = m_User.m_Animation["pre-" + m_SkillComps[index].m_SkillName.ConvertName()].length;
            //handler every skill
            StartCoroutine(StopSkillWithDuration(m_DelayTime + m_SkillComps[index].GetDuration()));

			m_User.PrepareSkill(GetEquippedSkillSetting(index));
            Active= index;
            m_User.EnableAttack = false;
            m_User.DoAction("pre-" + skillName, WrapMode.ClampForever, false);
			m_Motor.facingDirection = m_User.CurrentDirection;
            m_SkillComps[index].Prepare();
        }
    }

    /// <summary>
    /// This method is for activate the skill after PreSkill and set state to Skill.
    /// </summary>
    /// <param name="index">Skill index.</param>
    public void ActivateSkill(int index)
    {
        m_DelayTime = m_SkillComps[index].GetDuration();
        // Cooldown and MP are only applied at release, so a cast interrupted in PreSkill costs
        // nothing.
        m_CdTime[index] = GetEquippedSkillSetting(index).SkillCooldown;
        m_User.ReduceMP(GetEquippedSkillSetting(index).MPCost);
        m_User.EnableAttack = false;
        m_User.SetState(CharState.Skill);
        m_User.ReleaseSkill();
        m_SkillComps[index].Activate();
    }

    /// <summary>
    /// This method is for deactivate skill after Skill and set state to AfterSkill.
    /// </summary>
    /// <param name="index">Skill index.</param>
    public void FinishSkill(int index)
    {
        m_SkillComps[index].Deactivate();
        m_User.SetState(CharState.AfterSkill);
        Active = -1;
        // skillName now holds the post animation name and is cleared after use, so it cannot be
        // reused.
        skillName = "post-" + skillName;
        m_DelayTime = m_User.m_Animation[skillName].length;
        m_User.DoAction(skillName, WrapMode.Once, false);
        skillName = string.Empty;
    }

    /// <summary>
    /// This method will get the information player is using what skill.
    /// </summary>
    /// <param name="index">From 0 to 3.</param>
    public PlayerSkillData GetEquippedSkillSetting(int index)
    {
        if (m_User.CType != CharType.Opponent)
        {
            // For non-opponents the index goes through EquippedSkillOrder to reach the skill data.
            return m_User.GetDataSkills().CharacterActiveSkills[m_User.GetDataSkills().EquippedSkillOrder[index]];
        }
        return ModelOpponent.Instance.Opponent.Skills.CharacterActiveSkills[index];
    }

    /// <summary>
    /// This method will get the information player equipped skill.
    /// </summary>
    /// <returns>The equipped skill from 0 to 4.</returns>
    public int CountEquippedSkills()
    {
        if (m_User.CType != CharType.Opponent)
        {
            return m_User.GetDataSkills().EquippedSkillOrder.Count;
        }
        return ModelOpponent.Instance.Opponent.Skills.CharacterActiveSkills.Count;
    }

    /// <summary>
    /// Triggers for COOP Game.
    /// </summary>
    public void AddTriggerToSkill()
    {
        for (int i = 0; i < m_SkillComps.Length; i++)
            m_SkillComps[i].AddTrigger();
    }

    private IEnumerator StopSkillWithDuration(float duration)
    {
        yield return new WaitForSeconds(duration);
        m_User.FinishSkill();
        if (canAffectCamera)
        {
            // Zoom-out begins 0.3 s after the skill ends; smoothTime is then set to 0 once the
            // zoom-out time has passed.
            yield return new WaitForSeconds(0.3f);
			Cam.Instance.smoothTime = CAM_ZOOM_TIME_OUT;
			Cam.Instance.depthY = m_OriginalDepthY;
			yield return new WaitForSeconds(CAM_ZOOM_TIME_OUT);
			Cam.Instance.smoothTime = 0f;
        }
    }
}
