/*
 * Releases a frost nova around the boss that damages nearby players, may knock them back, and
 * slows them. Activate does not call the base Activate. Instead, Prepare calls the base Prepare
 * and then the base Activate, so the shared activation step (the skill sound) happens during
 * preparation. Activate itself locks the body, plays the animation and the effect, and applies
 * SlowExplode immediately.
 */
using UnityEngine;

/// <summary>
/// Frost Nova
/// </summary>

public class BSCFrozen : BossSkillComponent
{
    ParticleSystem m_Eff;

    public override void Generate()
    {
        base.Generate();
        // The effect is attached to the boss with no offset, so it stays centred on the boss.
        m_MainEffect.parent = user.m_Transform;
        m_MainEffect.localPosition = Vector3.zero;

        m_Eff = m_MainEffect.particleSystem;
    }

    public override void Prepare()
    {
        base.Prepare();

        base.Activate();
    }

    public override void Activate()
    {
        motor.m_Rigidbody.isKinematic = true;

        user.DoAction(m_SkillName, WrapMode.Once);
        m_Eff.Play();

        SlowExplode(40f);
    }

    void SlowExplode(float radius)
    {
        for (int i = 0; i < Global.m_Players.Count; ++i)
        {
            if (Global.m_Players[i] != null && Global.m_Players[i].CState != CharState.Dead)
            {
                // The squared distance is compared directly with the argument, so 40 reaches
                // players closer than about 6.32 units, not 40 units.
                if ((user.m_Transform.localPosition - Global.m_Players[i].CurrentPosition).sqrMagnitude < radius)
                {
                    Global.m_Players[i].ApplyDamage(user.CalculateDamage());
                    if (Random.Range(0f, 1f) <= user.GetSetting().Break)
                    {
                        Global.m_Players[i].Break(user.m_Transform.localPosition);
                    }
                    // Each hit player gets a separate 5-second 50% slow, regardless of the skill
                    // data.
                    StartCoroutine(StatusManagerSystem.Instance.Slow(
                        Global.m_Players[i], 5f, 0.5f
                    ));
                }
            }
        }
    }
}
