using UnityEngine;

/// <summary>
/// Base for skills; the order is Generate once, then Prepare, Activate and Deactivate for each use.
/// </summary>
public class SkillComponent : MonoBehaviour {
    /// <summary>
    /// Idle effects are parked here instead of being disabled, so they can be moved back without
    /// re-enabling.
    /// </summary>
    protected static Vector3 m_FarAwayPosition = new Vector3(77f, 77f, 77f);
    public AudioClip m_MainAudio;
    [HideInInspector]
    public MovementMotor motor;
    [HideInInspector]
    public string m_SkillName;
    protected Transform m_MainEffect;
    protected Transform m_SubEffect;
    protected Quaternion m_OriginalQuaternion;
    protected Transform m_TargetObj;
    protected Vector3 m_SkillDirection;

    public Transform TargetObj {
        set { m_TargetObj = value; }
    }

    public virtual void Generate() {
        //Init skill component
    }

    public virtual void Prepare() {
        //Just setup skill direction, then skill is ready to activate.
    }

    public virtual void Activate() {
        //Call after prepare() to create damage
    }

    public virtual void Deactivate() {
        //Call when skill done
    }

    public virtual float GetDuration() {
        return 0f;
    }

    public virtual void AddTrigger() {}
}
