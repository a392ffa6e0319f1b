using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This skill system is for boss.
/// </summary>
[AddComponentMenu("3War/Systems/BossSkillSystem")]
public class BossSkillSystem : MonoBehaviour
{
    private Boss m_Boss;
    private Player m_Target;
    private MovementMotor m_Motor;
    // The numbers of the skill have.
    private float[] m_CdTime;
    private BossSkillComponent[] m_SkillComps;

    /// <summary>
    /// Skills are divided into 2: Melee and Range.
    /// </summary>
    private List<int> m_Melee;
    private List<int> m_Range;
    /// <summary>
    /// This is for countdown the spell use AI decide.
    /// </summary>
    private float m_DelayTime;
    private int m_Active = -1;
    private string skillName = string.Empty;

    void Start()
    {
        m_Boss = GetComponent<Boss>();
        m_Motor = GetComponent<MovementMotor>();
        m_Target = GameScene.Instance.getPlayer;
        // This code generates the cooldown of the number of allocated skills of boss.
        m_CdTime = new float[m_Boss.GetBossSetting().Skills.Count];
        // Getting the components
        m_SkillComps = new BossSkillComponent[m_CdTime.Length];
        m_Melee = new List<int>();
        m_Range = new List<int>();
        for (int i = 0; i < m_CdTime.Length; i++)
        {
            // Skills start on full cooldown, so the boss cannot cast any skill until its cooldown
            // first elapses.
            m_CdTime[i] = m_Boss.GetBossSetting().Skills[i].Cooldown;
            // The prefab path is the skill name with spaces removed; a missing prefab leaves a
            // null that fails on the next line.
            m_SkillComps[i] = Instantiate(Resources.Load(Constants.SKILL_PREFABS + "Boss/" + m_Boss.GetBossSetting().Skills[i].Name.Replace(" ", string.Empty), typeof(BossSkillComponent))) as BossSkillComponent;
            m_SkillComps[i].user = m_Boss;
            m_SkillComps[i].motor = m_Motor;
            m_SkillComps[i].target = m_Target;
            m_SkillComps[i].Data = m_Boss.GetBossSetting().Skills[i];
            m_SkillComps[i].Generate();
            // Any type other than exactly "melee" counts as a range skill.
            if (m_Boss.GetBossSetting().Skills[i].Type == "melee")
                m_Melee.Add(i);
            else
                m_Range.Add(i);
        }
    }

    /// <summary>
    /// Reducing cooldown for each skill.
    /// The cooldown will reset if call the skills. 
    /// </summary>
    void Update()
    {
        for (int i = 0; i < m_CdTime.Length; i++)
        {
            if (m_CdTime[i] > 0)
                m_CdTime[i] -= Time.deltaTime;
            else m_CdTime[i] = 0;
        }
        // m_DelayTime times each phase; when it runs out the state advances PreSkill to Skill to
        // AfterSkill to Idle.
        if (m_DelayTime > 0)
            m_DelayTime -= Time.deltaTime;
        else
        {
            m_DelayTime = 0;
            if (m_Boss.CState == CharState.PreSkill)
                ActiveSkill(m_Active);
            else if (m_Boss.CState == CharState.Skill)
                AfterSkill(m_Active);
            else if (m_Boss.CState == CharState.AfterSkill)
            {
                m_Boss.SetState(CharState.Idle);
                m_Boss.EnableController = true;
                m_Boss.EnableAttack = true;
            }
        }
    }

    /// <summary>
    /// This method is for activate spell, and then set state to PreSkill.
    /// The AI decides what spell and when to release spell for Boss.
    /// </summary>
    /// <param name="type">Type spell for active.</param>
    public void PreSkill (string type)
    {
        // Checks with a cost of zero, so only general skill availability matters for the boss.
        if (m_Boss.CheckSkillEnable(0))
        {
            int skillIndex;
            if (type == "melee")
            skillIndex = m_Melee[Random.Range(0, m_Melee.Count)];
            else skillIndex = m_Range[Random.Range(0, m_Range.Count)];

            // Is the skill still on cooldown?
            if (m_CdTime[skillIndex] > 0)
                return;

            skillName = m_SkillComps[skillIndex].m_SkillName;
			// The delay returned here is how long PreSkill lasts before ActiveSkill runs.
			m_DelayTime = m_Boss.PrepareSkill(skillIndex);
            m_Active = skillIndex;
            m_Boss.SetState(CharState.PreSkill);
            m_Boss.EnableAttack = false;
            // Run the prepare animation for skill.
            m_Boss.DoAction("pre-" + skillName, WrapMode.Once, false);
            m_SkillComps[skillIndex].Prepare();
        }
    }
    /// <summary>
    /// This method is for activate the spell after PreSkill and set state to Skill.
    /// </summary>
    /// <param name="index">Skill index.</param>
    public void ActiveSkill(int index)
    {
        if (m_Active == -1)
            return;
        m_Boss.ReleaseSkill();
        m_DelayTime = m_SkillComps[index].GetDuration();
        // Cooldown restarts at release, not at preparation.
        m_CdTime[index] = m_SkillComps[index].Data.Cooldown;
        m_Boss.EnableAttack = false;
        m_Boss.SetState(CharState.Skill);
        m_SkillComps[index].Activate();
    }
    /// <summary>
    /// This method is for deactivate skill after Skill and set state to AfterSkill.
    /// </summary>
    /// <param name="index">Skill index.</param>
    public void AfterSkill(int index)
    {
        if (m_Active == -1)
            return;
        m_SkillComps[index].Deactivate();
        // Cleared before the state change so a repeat call in the same phase returns early.
        m_Active = -1;
        // skillName must still hold the name set in PreSkill; the post animation length sets how
        // long AfterSkill lasts.
        m_DelayTime = m_Boss.m_Animation["post-" + skillName].length;
        m_Boss.SetState(CharState.AfterSkill);
        m_Boss.FinishSkill();
        m_Boss.DoAction("post-" + skillName, WrapMode.Once, false);
        m_Motor.turningSpeed = m_Boss.TURNING_SPEED;
    }
    /// <summary>
    /// This method will break the skill if player is using cast skill.
    /// </summary>
    /// <param name="index">Skill index.</param>
    public void ForceStop (int index)
    {
        if (m_Active == -1)
            return;
        // Index 0 falls to the loop that deactivates every skill, not just skill 0.
        if (index > 0)
            m_SkillComps[index].Deactivate();
        else
        for (int i = 0; i < m_CdTime.Length; i++) {
            m_SkillComps[i].Deactivate();
        }
        
        m_Active = -1;
        m_Boss.EnableController = true;
        m_Boss.FinishSkill();
        m_Motor.turningSpeed = m_Boss.TURNING_SPEED;
    }

    public void SetCoopComponent()
    {
        for (int i = 0; i < m_SkillComps.Length; i++)
            m_SkillComps[i].AddTrigger();
    }
}
