/*
 * Makes the boss turn toward its player target during preparation, then breathe fire forward in a
 * cone for one second. Prepare unlocks the rigidbody, freezes movement and sets track, so that
 * Update keeps rotating the boss in place toward the player. Activate clears track, which fixes
 * the aim, then locks the body and positions and rotates the effect in front of the weapon. It
 * also starts BurnItDown, which damages players inside the cone on repeated ticks. Deactivate also
 * clears track so turning stops if the skill ends early.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Fire Breath directed toward target
/// </summary>
public class BSCFireBreath : BossSkillComponent
{
    ParticleSystem m_Eff;

    // should track target
    bool track = false;

    public override void Generate()
    {
        base.Generate();
        m_MainEffect.localPosition = Vector3.zero;

        m_Eff = m_MainEffect.particleSystem;
    }

    public override void Prepare()
    {
        base.Prepare();

        motor.m_Rigidbody.isKinematic = false;
        motor.FreezeMovement();
        track = true;
    }

    public override void Activate()
    {
        base.Activate();

        track = false;

        user.DoAction(m_SkillName, WrapMode.ClampForever, true);
        motor.m_Rigidbody.isKinematic = true;

        // The effect is placed 1.5 units ahead of the weapon along the boss's facing, and it is
        // rotated by the boss's rotation combined with the prefab's original rotation.
        m_MainEffect.localPosition = user.weapon.position + user.m_Transform.forward * 1.5f;
        m_MainEffect.localRotation = user.m_Transform.localRotation * m_OriginalQuaternion;

        m_Eff.Play();

        StartCoroutine(BurnItDown());
    }

    public override void Deactivate()
    {
        base.Deactivate();
        track = false;
    }

    public override float GetDuration()
    {
        return 1f;
    }

    void Update()
    {
        if (track)
        {
            // Calling Move with a zero speed argument turns the boss toward the player without
            // moving it, judging by the preceding FreezeMovement call.
            user.Move(user.m_Player.transform.localPosition - user.CurrentPosition, 0f, true, Vector3.zero);
        }
    }

    IEnumerator BurnItDown()
    {
        float duration = GetDuration();
        // The loop ticks every 0.15 s until 1 second is used up: the remaining time goes 1, 0.85,
        // … 0.1, then -0.05, so damage is applied 7 times.
        while (duration > 0)
        {
            yield return new WaitForSeconds(0.15f);
            duration -= 0.15f;
            for (int i = 0; i < Global.m_Players.Count; ++i)
            {
                if (Global.m_Players[i] != null && Global.m_Players[i].CState != CharState.Dead)
                {
                    // A hit needs a squared distance of at most 225 (15 units) and an angle under
                    // 20° from the boss's forward direction, which is a 40° cone in total.
                    if ((user.CurrentPosition - Global.m_Players[i].m_Transform.localPosition).sqrMagnitude <= 225f &&
                       Vector3.Angle(Global.m_Players[i].m_Transform.localPosition - user.m_Transform.localPosition, user.m_Transform.forward) < 20)
                    {
                        Global.m_Players[i].ApplyDamage(user.CalculateDamage());
                    }
                }
            }
        }
    }
}
