/*
 * Dashes the user toward the target point and erupts there once the skill animation ends. Activate
 * turns the user and moves it at run speed times the movement multiplier, then starts
 * VolcanoExplode with the animation length as the delay. After that wait the effect is placed on
 * the ground at the target, the base Activate runs, and targets within 5 units are damaged and
 * stunned for the skill duration. The effect is stopped and parked 1 s later.
 */
using UnityEngine;

public class SCVolcano : PlayerSkillComponent {

    private ParticleSystem m_mEff;

    public override void Generate() {
        base.Generate();
        m_MainEffect.localPosition = m_FarAwayPosition;
        m_mEff = m_MainEffect.GetComponent<ParticleSystem>();
    }

    public override void Activate() {
        user.EnableController = true;
        user.DoAction(m_SkillName, WrapMode.Once);
        user.CurrentDirection = (m_TargetObj.position - user.CurrentPosition).normalized;
        user.Move(user.CurrentDirection, user.GetSetting().SpeedRun * m_Data.SkillSpeedMovementMult);
        StartCoroutine(VolcanoExplode(GetDuration(), m_Data.SkillDuration));
    }

    public override float GetDuration() {
        return user.m_Animation[m_SkillName].length;
    }

    private System.Collections.IEnumerator VolcanoExplode(float delay, float duration) {
        yield return new WaitForSeconds(delay);
        // The target position is read when the eruption happens, not when the skill is cast.
        Vector3 eruptionPos = m_TargetObj.position;
        eruptionPos.y = 0.1f;
        m_MainEffect.localPosition = eruptionPos;
        m_mEff.Play();
        CamShake.Instance.DoShake();
        // The base activation is deferred to the eruption instead of running at cast time.
        base.Activate();
        //Hit them all, some are sastified, some do their jobs.
        for (int i = 0; i < targets.Count; i++) {
            if (targets[i] != null && !targets[i].isInvulnerable) {
                if ((m_TargetObj.position - targets[i].m_Transform.localPosition).sqrMagnitude <= 5 * 5) {
                    DamageSystem.PlayerDealDamage(user, targets[i], -1);
                    targets[i].Break(m_TargetObj.position);
                    // Each stun runs as its own coroutine started on this component, lasting the
                    // skill duration.
                    StartCoroutine(StatusManagerSystem.Instance.Stun(targets[i], duration));
                }
            }
        }
        yield return new WaitForSeconds(1.0f);
        m_mEff.Stop();
        m_MainEffect.localPosition = m_FarAwayPosition;
    }
}
