/*
 * Spins a damaging tornado around the user while the user keeps control. Generate parents the main
 * effect and a dust sub-effect to the user and sets both particle lifetimes to the skill duration.
 * Activate plays them and loops the skill audio on the user's source. Tornado then hits targets
 * within 4 units every 0.5 s until the time is up, and stops the effects and audio. Deactivate
 * zeroes the countdown so the loop ends after its current wait.
 */
using UnityEngine;

public class SCTornado : PlayerSkillComponent {

    private float _duration;

    private ParticleSystem m_mEff;
    private ParticleSystem m_sEff;

    public override void Generate() {
        base.Generate();
        m_MainEffect.parent = user.m_Transform;
        m_MainEffect.localPosition = Vector3.zero;
        m_MainEffect.SetPositionY(1.7f);
        m_mEff = m_MainEffect.GetComponent<ParticleSystem>();
        m_mEff.startLifetime = m_Data.SkillDuration;
        // The dust is created at the user's position and rotation before it is parented, so it
        // starts on the user.
        m_SubEffect = Instantiate(Resources.Load(Constants.EFFECT_PREFABS + "Skills/Tornado_Dust", typeof(Transform)), user.CurrentPosition, user.m_Transform.rotation) as Transform;
        m_SubEffect.parent = user.m_Transform;
        m_sEff = m_SubEffect.GetComponent<ParticleSystem>();
        m_sEff.startLifetime = m_Data.SkillDuration;
    }

    public override void Activate() {
        user.EnableController = true;
        user.DoAction(m_SkillName, WrapMode.Loop);
        motor.freezeRotation = true;
        m_mEff.Play();
        m_sEff.Play();
        user.m_Audio.clip = m_MainAudio;
        user.m_Audio.loop = true;
        user.m_Audio.Play();
        StartCoroutine(Tornado());
    }

    public override void Deactivate() {
        base.Deactivate();
        // With _duration at 0 the loop exits at its next check, and the coroutine then also stops
        // and clears the user's audio.
        _duration = 0f;
        m_mEff.Stop();
        m_mEff.Clear();
        m_sEff.Stop();
        m_sEff.Clear();
    }

    private System.Collections.IEnumerator Tornado() {
        _duration = m_Data.SkillDuration;
        while (_duration > 0) {
            for (int j = 0; j < targets.Count; j++) {
                if (targets[j] != null && !targets[j].isInvulnerable) {
                    // 16 is 4 squared: a 4-unit radius around the user.
                    if ((user.m_Transform.localPosition - targets[j].m_Transform.localPosition).sqrMagnitude <= 4 * 4) {
                        DamageSystem.PlayerDealDamage(user, targets[j], -1);
                        targets[j].Break(user.m_Transform.localPosition);
                    }
                }
            }
            // Ticks every half second: a 3 s duration hits at the remaining times 3, 2.5, 2, 1.5,
            // 1 and 0.5, six hits on a target that stays in range.
            yield return new WaitForSeconds(0.5f);
            _duration -= 0.5f;
        }
        m_mEff.Stop();
        m_mEff.Clear();
        m_sEff.Stop();
        m_sEff.Clear();
        user.m_Audio.Stop();
        user.m_Audio.loop = false;
        user.m_Audio.clip = null;
    }
}
