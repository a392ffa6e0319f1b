/*
 * Runs a black-hole area attack centred on the boss that repeatedly damages and slows nearby
 * players for the skill's configured duration. Prepare lifts the boss into flight, and Activate
 * lands it, locks the rigidbody, holds the animation on its last frame, starts the effect, and
 * begins the ActivateHole coroutine. Deactivate stops the particles. GetDuration uses
 * m_Data.Duration instead of the animation length, so the skill lasts as long as the configured
 * data says.
 */
using UnityEngine;
using System.Collections;

public class BSCBlackHole : BossSkillComponent
{
    ParticleSystem m_Eff;

    public override void Generate()
    {
        base.Generate();
        m_MainEffect.parent = user.m_Transform;
        // The effect is a child of the boss, so it follows the boss, raised 0.2 units to sit just
        // above the ground.
        m_MainEffect.localPosition = new Vector3(0f, 0.2f, 0f);

        m_Eff = m_MainEffect.particleSystem;
    }

    public override void Prepare()
    {
        base.Prepare();

        user.Fly(true);
    }

    public override void Activate()
    {
        base.Activate();

        motor.m_Rigidbody.isKinematic = true;

        // ClampForever keeps the final pose for the whole configured duration rather than
        // returning to idle.
        user.DoAction(m_SkillName, WrapMode.ClampForever);

        m_Eff.Play();
        CamShake.Instance.DoShake();

        user.Fly(false);

        StartCoroutine(ActivateHole());
    }
    public override void Deactivate()
    {
        base.Deactivate();
        m_Eff.Stop();
    }

    public override float GetDuration()
    {
        return m_Data.Duration;
    }

    IEnumerator ActivateHole()
    {
        // The number of ticks is Duration / 0.5; for example, Duration 3 gives 6 ticks, about 3
        // seconds in total, because each tick waits 0.5 s after it is applied.
        for (int u = 0; u < m_Data.Duration / 0.5f; ++u)
        {
            for (int i = 0; i < Global.m_Players.Count; ++i)
            {
                if (Global.m_Players[i] != null && Global.m_Players[i].CState != CharState.Dead)
                {
                    // A squared distance under 49 means within 7 units of the boss's current
                    // position.
                    if ((user.CurrentPosition - Global.m_Players[i].CurrentPosition).sqrMagnitude < 49f)
                    {
                        Global.m_Players[i].ApplyDamage(user.CalculateDamage());

                        // Each tick starts a new 50% slow lasting the full Duration, so a player
                        // who stays inside receives one slow request per tick.
                        StartCoroutine(StatusManagerSystem.Instance.Slow(
                            Global.m_Players[i], m_Data.Duration, 0.5f
                        ));
                    }
                }
            }
            yield return new WaitForSeconds(0.5f);
        }
    }
}
