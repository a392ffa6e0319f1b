/*
 * Fire strike on a ground spot 8.5 units in front of the user. Prepare re-enables the controller
 * and freezes the motor's movement. Activate freezes the user, places and plays the effect at that
 * spot, shakes the camera and starts HellFire. HellFire damages targets within 4 units once, then
 * parks and stops the effect 2 s later.
 */
using UnityEngine;

public class SCHellFire : PlayerSkillComponent
{
    private ParticleSystem m_Eff;

    private Vector3 m_Target;

    public override void Generate()
    {
        base.Generate();
        m_Eff = m_MainEffect.GetComponent<ParticleSystem>();
        m_MainEffect.localPosition = m_FarAwayPosition;
    }

    public override void Prepare()
    {
        user.EnableController = true;
        motor.FreezeMovement();
    }
    
    public override void Activate()
    {
        base.Activate();
        user.EnableController = false;
        user.DoAction(m_SkillName, WrapMode.Loop);
        motor.Freeze();
        // Example: a user at the origin facing +z gives (0, 0.1, 8.5) once y is set.
        m_Target = user.CurrentPosition + user.m_Transform.forward * 8.5f;
        m_Target.y = 0.1f;
        m_MainEffect.localPosition = m_Target;
        m_Eff.Play();
        CamShake.Instance.DoShake();
        StartCoroutine(HellFire());
    }

    public override float GetDuration()
    {
        return user.m_Animation[m_SkillName].length;
    }

    private System.Collections.IEnumerator HellFire()
    {
        for (int i = 0; i < targets.Count; i++) {
            if (targets[i] != null && !targets[i].isInvulnerable) {
                // 16 is the squared radius, i.e. 4 units around the impact point.
                if ((m_MainEffect.localPosition - targets[i].m_Transform.localPosition).sqrMagnitude <= 16f) {
                    DamageSystem.PlayerDealDamage(user, targets[i], -1);
                    targets[i].Break(user.m_Transform.localPosition);
                }
            }
        }
        yield return new WaitForSeconds(2f);
        m_MainEffect.localPosition = m_FarAwayPosition;
        m_Eff.Stop();
    }
}
