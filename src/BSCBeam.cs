/*
 * Places a delayed beam strike at the spot where the boss's player target stood when the skill
 * began. Generate parks the effect at m_FarAwayPosition and caches its particle system. Activate
 * locks the rigidbody, plays the animation, records the target's x and z, and starts Strike. After
 * the animation's length, and only if the boss is still alive, Strike moves the effect there and
 * damages every living player within 5 units. It may also knock them back, and it shakes the
 * camera.
 */
using UnityEngine;
using System.Collections;

public class BSCBeam : BossSkillComponent
{
    ParticleSystem m_Eff;

    /// <summary>
    /// Strike position on the ground plane: y is fixed at 0.1 in Generate, and x and z are
    /// overwritten on each activation.
    /// </summary>
    Vector3 m_TargetPos = Vector3.zero;

    public override void Generate()
    {
        base.Generate();

        m_MainEffect.localPosition = m_FarAwayPosition;
        m_Eff = m_MainEffect.particleSystem;
        m_TargetPos.y = 0.1f;
    }

    public override void Activate()
    {
        base.Activate();

        motor.m_Rigidbody.isKinematic = true;

        user.DoAction(m_SkillName, WrapMode.Once);

        // The position is captured once here, so a player who moves away during the wind-up
        // escapes the beam.
        m_TargetPos.x = user.m_Player.transform.localPosition.x;
        m_TargetPos.z = user.m_Player.transform.localPosition.z;

        StartCoroutine(Strike());
    }

    IEnumerator Strike()
    {
        // GetDuration is the base animation-clip length, so the hit lands as the skill animation
        // ends.
        yield return new WaitForSeconds(GetDuration());

        if (user.CState != CharState.Dead)
        {
            m_MainEffect.localPosition = m_TargetPos;
            m_Eff.Play();

            for (int i = 0; i < Global.m_Players.Count; ++i)
            {
                if (Global.m_Players[i] != null && Global.m_Players[i].CState != CharState.Dead)
                {
                    // The squared distance below 25 means players closer than 5 units; for
                    // example, a player 3 units away (squared distance 9) is hit, and one 6 units
                    // away (36) is not.
                    if ((m_MainEffect.localPosition - Global.m_Players[i].CurrentPosition).sqrMagnitude < 25f)
                    {
                        Global.m_Players[i].ApplyDamage(user.CalculateDamage());
                        // The Break setting acts as a probability: with Break 0.3, a roll of 0.25
                        // knocks the player back from the boss's position.
                        if (Random.Range(0f, 1f) <= user.GetSetting().Break)
                        {
                            Global.m_Players[i].Break(user.m_Transform.localPosition);
                        }
                    }
                }
            }

            CamShake.Instance.DoShake();
        }
    }
}
