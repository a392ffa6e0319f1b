/*
 * Leaves an illusion where the user stands and explodes it 1.5 s later. Generate loads the
 * IllusionExplosion sub-effect and parks it. Activate places the main effect at the user, freezes
 * rotation and moves the user. Explode then plays the explosion at the illusion's spot, damages
 * targets within 5 units and parks the main effect. Deactivate resets the motor.
 */
using UnityEngine;

public class SCIllusion : PlayerSkillComponent {

    private ParticleSystem m_Eff;

    public override void Generate() {
        base.Generate();
        m_SubEffect = Instantiate(Resources.Load(Constants.EFFECT_PREFABS + "Skills/IllusionExplosion", typeof(Transform))) as Transform;
        m_SubEffect.parent = transform;
        m_SubEffect.localPosition = m_FarAwayPosition;
        m_Eff = m_SubEffect.GetComponent<ParticleSystem>();
    }

    public override void Activate() {
        base.Activate();
        m_SkillDirection = (m_TargetObj.position - user.CurrentPosition).normalized;
        motor.freezeRotation = true;
        motor.FreezeRotation();
        m_MainEffect.localPosition = user.CurrentPosition;
        m_MainEffect.rotation = user.m_Transform.rotation * m_OriginalQuaternion;
        user.EnableController = false;
        user.DoAction(m_SkillName, WrapMode.Once);
        // Both the direction and the speed are negated here; with a multiplier of 1 the call
        // receives -m_SkillDirection and a speed of -10.
        user.Move(-m_SkillDirection, 10f * -m_Data.SkillSpeedMovementMult);
        StartCoroutine(Explode());
    }

    public override void Deactivate() {
        motor.Reset();
    }

    public override float GetDuration() {
        return user.m_Animation[m_SkillName].length;
    }

    private System.Collections.IEnumerator Explode() {
        yield return new WaitForSeconds(1.5f);
        // The main effect has not moved since activation, so the explosion goes off where the user
        // stood then, at height 1.
        Vector3 explosionPos = m_MainEffect.localPosition;
        explosionPos.y = 1f;
        m_SubEffect.localPosition = explosionPos;
        m_Eff.Play();
        for (int i = 0; i < targets.Count; i++) {
            if (targets[i] != null && !targets[i].isInvulnerable) {
                // 25 is the squared radius: 5 units around the illusion.
                if ((m_MainEffect.localPosition - targets[i].m_Transform.localPosition).sqrMagnitude <= 25f) {
                    DamageSystem.PlayerDealDamage(user, targets[i], -1);
                    targets[i].Break(m_TargetObj.localPosition);
                }
            }
        }
        m_MainEffect.localPosition = m_FarAwayPosition;
    }
}
