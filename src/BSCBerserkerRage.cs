/*
 * Gives the Doom boss a timed buff that doubles its damage and defence while particle effects play
 * on both hands. Generate attaches the main effect to the left hand and a cloned copy to the
 * right. Activate saves the current boss setting values, writes doubled ones, sets the boss
 * flying, and starts Buff. After m_Data.Duration, Buff stops the effects, writes the saved values
 * back and ends flying.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Doom boss shout
/// </summary>
public class BSCBerserkerRage : BossSkillComponent
{
    ParticleSystem m_Effect1;
    ParticleSystem m_Effect2;

    /// <summary>
    /// Undoubled damage and defence captured at activation; Buff restores exactly these values, so
    /// any change made to the setting during the buff is overwritten.
    /// </summary>
    int Damage;
    int Def;

    public override void Generate()
    {
        base.Generate();
        m_MainEffect.parent = user.GetComponent<BossDoom>().m_HandLeft;
        m_MainEffect.localPosition = Vector3.zero;

        // The clone inherits the effect already parented to the left hand, so it is reparented to
        // the right hand and re-centred.
        GameObject eff2 = Instantiate(m_MainEffect.gameObject) as GameObject;
        eff2.transform.parent = user.GetComponent<BossDoom>().m_HandRight;
        eff2.transform.localPosition = Vector3.zero;

        m_Effect1 = m_MainEffect.particleSystem;
        m_Effect2 = eff2.particleSystem;
    }

    public override void Activate()
    {
        base.Activate();
        user.DoAction(m_SkillName, WrapMode.Once);

        m_Effect1.Play();
        m_Effect2.Play();

        Damage = user.GetBossSetting().Damage;
        Def = user.GetBossSetting().Defend;

        // For example, damage 40 and defend 10 become 80 and 20 until Buff runs.
        user.GetBossSetting().Damage = Damage*2;
        user.GetBossSetting().Defend = Def*2;

        user.Fly(true);
        CamShake.Instance.DoShake();
        StartCoroutine(Buff());
    }

    IEnumerator Buff()
    {
        yield return new WaitForSeconds(m_Data.Duration);
        m_Effect1.Stop();
        m_Effect2.Stop();

        user.GetBossSetting().Damage = Damage;
        user.GetBossSetting().Defend = Def;
        user.Fly(false);
    }
}
