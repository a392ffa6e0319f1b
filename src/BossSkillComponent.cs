/*
 * Provides the shared lifecycle for boss skills, which concrete skills extend. Generate loads and
 * parents the effect prefab named after the skill data. Prepare freezes the boss while turning it
 * in its current direction. Activate plays the optional skill sound. Deactivate resets the motor.
 * GetDuration defaults to the length of the skill animation, which concrete skills may override.
 * Subclasses must call Generate before using m_MainEffect or m_SkillName.
 */
using UnityEngine;

public class BossSkillComponent : SkillComponent
{
    [HideInInspector]public Boss user;
	[HideInInspector]public Player target;
    protected BossSkillData m_Data;
    public BossSkillData Data { get { return m_Data; } set { m_Data = value; } }
    /// <summary>
    /// Generate skill effect object
    /// </summary>
    public override void Generate()
    {
        // The skill name has its spaces removed to form the prefab name, then it is lower-cased
        // once the prefab is loaded. Animation lookups therefore use the lower-cased, space-free
        // form.
        m_SkillName = m_Data.Name.Replace(" ", string.Empty);

        // instantiate effect
        m_MainEffect = (Instantiate(Resources.Load(Constants.EFFECT_PREFABS + "BossSkills/" + m_SkillName, typeof(Transform))) as Transform);
        m_MainEffect.parent = transform;
        // The prefab's starting rotation is kept so subclasses can combine it with the boss's
        // rotation when aiming.
        m_OriginalQuaternion = m_MainEffect.rotation;
        m_SkillName = m_SkillName.ToLower();
    }

    public override float GetDuration()
	{    
		return user.m_Animation[m_SkillName].length;
	}
	
	public override void Prepare()
	{
		base.Prepare();
        motor.FreezeMovement();
		user.Move(user.CurrentDirection, 0f, true, Vector3.zero);
	}
	
	public override void Activate()
	{
		base.Activate();
        if (m_MainAudio != null)
        {
            user.m_Audio.PlayOneShot(m_MainAudio);
        }
	}
	
	public override void Deactivate()
	{
		base.Deactivate();
        motor.Reset();
	}
	
	public override void AddTrigger()
    {
        // Replaces the projectile behaviour with the co-op variant, still bound to this boss.
        DestroyObject(m_MainEffect.GetComponent(typeof(EwpProjectile)));
        m_MainEffect.gameObject.AddComponent<CoopEnemyProjectile>().user = user;
    }
}
