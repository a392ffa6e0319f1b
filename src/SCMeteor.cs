/*
 * Drops a meteor from height 10 above the user that falls forward, lands and slides on. Generate
 * names the effect after the stun length and loads the Meteor_Sub ground effect. Activate records
 * the start point and the user's forward direction and starts Meteor. Meteor descends each fixed
 * step until y is no longer above 0.75, then shakes the camera, places the ground effect with the
 * user's rotation, slides on for 1 s, holds for another 1 s and parks the meteor.
 */
using UnityEngine;

public class SCMeteor : PlayerSkillComponent {

    private Vector3 m_Pos;
    private Vector3 m_Dir;
    private float duration;

    private Quaternion m_SubQuaternion;
    private AnimationPlane m_SubAni;

    public override void Generate() {
        base.Generate();
        m_MainEffect.localPosition = m_FarAwayPosition;
        // The name carries the stun length, e.g. a duration of 2 gives "Stun 2".
        m_MainEffect.name = "Stun " + m_Data.SkillDuration;
        m_SubEffect = Instantiate(Resources.Load(Constants.EFFECT_PREFABS + "Skills/Meteor_Sub", typeof(Transform))) as Transform;
        m_SubEffect.parent = transform;
        m_SubQuaternion = m_SubEffect.rotation;
        m_SubAni = m_SubEffect.GetComponent<AnimationPlane>();
    }

    public override void Prepare() {
        user.EnableController = true;
        motor.FreezeMovement();
    }

    public override void Activate() {
        base.Activate();
        user.EnableController = false;
        user.DoAction(m_SkillName, WrapMode.Once);
        motor.Freeze();
        m_Pos = user.m_Transform.localPosition;
        m_Pos.y = 10;
        m_MainEffect.localPosition = m_Pos;
        m_Dir = user.m_Transform.forward;
        duration = 1f;
        StartCoroutine(Meteor());
    }

    public override float GetDuration() {
        return user.m_Animation[m_SkillName].length;
    }

    private System.Collections.IEnumerator Meteor() {
        // Falling 0.5 per step from y = 10 takes 19 steps to reach 0.5 and end the loop, moving 19
        // * 0.15 = 2.85 units horizontally.
        while (m_MainEffect.localPosition.y > 0.75f) {
            m_Pos.x += m_Dir.x * 0.15f;
            m_Pos.z += m_Dir.z * 0.15f;
            m_Pos.y -= 0.5f;
            m_MainEffect.localPosition = m_Pos;
            yield return new WaitForFixedUpdate();
        }
        CamShake.Instance.DoShake();
        Vector3 tmp = m_Pos;
        tmp.y = 0.1f;
        m_SubEffect.localPosition = tmp;
        m_SubEffect.localRotation = user.m_Transform.rotation * m_SubQuaternion;
        m_SubAni.StartAnimation();
        // Slide after impact: 0.25 units per step, about 12.5 units over 1 s with a 0.02 s step.
        while (duration > 0) {
            m_Pos.x += m_Dir.x * 0.25f;
            m_Pos.z += m_Dir.z * 0.25f;
            m_MainEffect.localPosition = m_Pos;
            yield return new WaitForFixedUpdate();
            duration -= Time.fixedDeltaTime;
        }
        // The second second keeps the meteor in place before it is parked.
        duration = 1f;
        while (duration > 0) {
            yield return new WaitForFixedUpdate();
            duration -= Time.fixedDeltaTime;
        }
        m_MainEffect.localPosition = m_FarAwayPosition;
    }
}
