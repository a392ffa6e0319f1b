/*
 * Calls down lightning around the user's position at cast time. Generate pools ten bolt effects
 * under this object. Activate locks the user and starts Storm, which fires five waves 0.2 s apart.
 * Each wave places one bolt at random with z below the center and one with z above it, within 5
 * units, shakes the camera and damages targets near the center. After a final 0.5 s all bolts are
 * parked and stopped.
 */
using UnityEngine;

public class SCStormLightning : PlayerSkillComponent {

    private ParticleSystem[] m_Bolts;
    private Transform[] m_Trans;
    //Used for search
    private Vector3 center;
    private Vector3 m_Target = Vector3.zero;

    public override void Generate() {
        m_SkillName = m_SkillName.ToLower();

        m_Bolts = new ParticleSystem[10];
        m_Trans = new Transform[10];
        for (int i = 0; i < 10; i++) {
            m_Bolts[i] = Instantiate(Resources.Load(Constants.EFFECT_PREFABS + "Skills/LightningBolt", typeof(ParticleSystem))) as ParticleSystem;
            m_Trans[i] = m_Bolts[i].transform;
            // The prefab's own height is copied into m_Target before the bolt is parked, so
            // strikes appear at that height.
            m_Target.y = m_Trans[i].localPosition.y;
            m_Trans[i].localPosition = m_FarAwayPosition;
            m_Trans[i].parent = transform;
        }
    }

    public override void Activate() {
        base.Activate();
        user.EnableController = false;
        user.DoAction(m_SkillName, WrapMode.Once);
        motor.Freeze();
        center = user.CurrentPosition;
        StartCoroutine(Storm());
    }

    public override float GetDuration() {
        // A fixed 1.2 s, while Storm itself runs 5 * 0.2 + 0.5 = 1.5 s.
        return 1.2f;
    }

    private System.Collections.IEnumerator Storm() {
        for (int j = 0; j < 5; j++) {
            m_Target.x = center.x + Random.Range(-5.0f, 5.0f);
            m_Target.z = center.z + Random.Range(-5.0f, 0.0f);
            // Bolts are used in pairs: wave j uses slots 2j and 2j + 1, so five waves fill all
            // ten.
            m_Trans[j * 2].localPosition = m_Target;
            m_Bolts[j * 2].Play();
            m_Target.x = center.x + Random.Range(-5.0f, 5.0f);
            m_Target.z = center.z + Random.Range(0.0f, 5.0f);
            m_Trans[j * 2 + 1].localPosition = m_Target;
            m_Bolts[j * 2 + 1].Play();
            CamShake.Instance.DoShake();
            for (int i = 0; i < targets.Count; i++) {
                if (targets[i] != null && !targets[i].isInvulnerable) {
                    // Squared radius 40, about 6.3 units, measured from the cast center rather
                    // than from the bolts.
                    if ((center - targets[i].m_Transform.localPosition).sqrMagnitude <= 40f) {
                        // Each wave passes a fifth of the calculated damage, so a target in range
                        // for all five waves receives the full value in total.
                        DamageSystem.PlayerDealDamage(user, targets[i], -1, (int)(user.CalculateDamage() / 5f));
                        targets[i].Break(user.m_Transform.localPosition);
                    }
                }
            }
            yield return new WaitForSeconds(0.2f);
        }
        yield return new WaitForSeconds(0.5f);
        //Time to die
        for (int j = 0; j < 10; j++) {
            m_Trans[j].localPosition = m_FarAwayPosition;
            m_Bolts[j].Stop();
        }
    }
}
