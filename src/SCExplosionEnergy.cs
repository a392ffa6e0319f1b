/*
 * Blast centered on the user. Generate attaches the particle effect to the user 0.2 units above
 * its origin. Activate locks the user into the skill animation, plays the effect and a camera
 * shake, and at once damages every listed target within 9 units that is not invulnerable, calling
 * Break with the user's position.
 */
using UnityEngine;

public class SCExplosionEnergy : PlayerSkillComponent {

    private ParticleSystem m_Eff;

    public override void Generate() {
        base.Generate();
        m_Eff = m_MainEffect.GetComponent<ParticleSystem>();
        m_MainEffect.parent = user.m_Transform;
        m_MainEffect.localPosition = new Vector3(0, 0.2f, 0);
    }

    public override void Activate() {
        base.Activate();
        user.EnableController = false;
        user.DoAction(m_SkillName, WrapMode.Once);
        motor.Freeze();
        m_Eff.Play();
        CamShake.Instance.DoShake();
        Explode(9f);
    }

    public override float GetDuration() {
        return user.m_Animation[m_SkillName].length;
    }

    private void Explode(float range) {
        for (int i = 0; i < targets.Count; i++) {
            if (targets[i] != null && !targets[i].isInvulnerable) {
                // The range is compared squared: 9 gives a squared distance of at most 81.
                if ((user.m_Transform.localPosition - targets[i].m_Transform.localPosition).sqrMagnitude <= range * range) {
                    DamageSystem.PlayerDealDamage(user, targets[i], -1);
                    targets[i].Break(user.m_Transform.localPosition);
                }
            }
        }
    }
}
