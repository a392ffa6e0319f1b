/*
 * Fires a projectile from the boss's weapon that travels straight along the boss's facing for 1.5
 * seconds. Generate links the projectile component to the boss and parks the effect far away.
 * Prepare lifts the boss, unlocks the body and turns it toward the player through Update while
 * track is set. Activate fixes the aim and starts Release, which moves the effect each physics
 * step and then parks it again. Deactivate ends tracking and flight.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Raven missile directed toward target
/// </summary>
public class BSCRaven : BossSkillComponent
{
    // should track target
    bool track = false;

    public override void Generate()
    {
        base.Generate();

        // The projectile needs its boss reference before it can be fired.
        m_MainEffect.GetComponent<EwpProjectile>().user = user;
        m_MainEffect.localPosition = m_FarAwayPosition;
    }

    public override void Prepare()
    {
        base.Prepare();

        user.Fly(true);

        motor.m_Rigidbody.isKinematic = false;
        motor.FreezeMovement();
        track = true;
    }

    public override void Activate()
    {
        base.Activate();

        track = false;

        motor.m_Rigidbody.isKinematic = true;

        user.DoAction(m_SkillName, WrapMode.ClampForever);
        StartCoroutine(Release(GetDuration(), user.weapon.position));
    }

    public override void Deactivate()
    {
        base.Deactivate();

        track = false;

        user.Fly(false);
    }

    public override float GetDuration()
    {
        return 1.5f;
    }

    void Update()
    {
        if (track)
        {
            user.Move(user.m_Player.transform.localPosition - user.CurrentPosition, 0f, true, Vector3.zero);
        }
    }

    IEnumerator Release(float time, Vector3 initPosition) 
    {
        // The launch height is forced to 1 whatever the weapon's height is.
        initPosition.y = 1f;
        m_MainEffect.localPosition = initPosition;
        m_MainEffect.localRotation = user.m_Transform.rotation * m_OriginalQuaternion;

        // initPosition is reused as the per-step displacement: one third of a unit along the
        // effect's forward axis in world space.
        initPosition = m_MainEffect.forward / 3;

        // Time is counted down by fixedDeltaTime, one move per physics step; for example, at 0.02
        // s per step this is 75 steps, or 25 units of travel.
        while (time > 0)
        {
            m_MainEffect.Translate(initPosition, Space.World);
            time -= Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }
        m_MainEffect.localPosition = m_FarAwayPosition;
    }
}
