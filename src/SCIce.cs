/*
 * Ice wave that travels from the user toward the target. Generate names the effect "Slow 3" as its
 * status marker. Activate fixes the user's facing toward the target, moves the user the opposite
 * way and launches the effect from the user at height 1 with the user's rotation. Release advances
 * it 0.6 units per step until the skill duration runs out, then parks it.
 */
using UnityEngine;

public class SCIce : PlayerSkillComponent {

    public override void Generate() {
        base.Generate();
        //We use status on object to determine which monster will be slowed.
        m_MainEffect.GetComponent<ParticleSystem>().Play();//To make it faster to pool
        m_MainEffect.name = "Slow " + 3;
    }

    public override void Prepare() {
        user.EnableController = true;
        motor.FreezeMovement();
    }

    public override void Activate() {
        base.Activate();
        m_SkillDirection = (m_TargetObj.position - user.CurrentPosition).normalized;
        motor.freezeRotation = true;
        motor.facingDirection = m_SkillDirection;
        user.EnableController = false;
        user.DoAction(m_SkillName, WrapMode.Once);
        // Recoil: the user moves opposite to the skill direction at run speed times the skill's
        // movement multiplier.
        user.Move(-m_SkillDirection, user.GetSetting().SpeedRun * m_Data.SkillSpeedMovementMult);
        m_MainEffect.localPosition = user.m_Transform.localPosition;
        m_MainEffect.SetPositionY(1f);
        m_MainEffect.rotation = user.m_Transform.rotation * m_OriginalQuaternion;
        StartCoroutine(Release(0.6f, m_Data.SkillDuration));
    }

    private System.Collections.IEnumerator Release(float distance, float duration) {
        while (duration >= 0) {
            m_MainEffect.localPosition += m_SkillDirection * distance;
            // Each step waits and subtracts fixedDeltaTime, so a 1 s duration with a 0.02 s step
            // gives about 51 steps of 0.6 units, roughly 30 units of travel.
            yield return new WaitForSeconds(Time.fixedDeltaTime);
            duration -= Time.fixedDeltaTime;
        }
        m_MainEffect.localPosition = m_FarAwayPosition;
    }
}
