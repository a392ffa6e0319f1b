/*
 * Summons a unit (m_MainEffect, with walk, attack and idle clips and its own motor) that rises out
 * of the ground at the target point and then fights nearby targets until its time runs out.
 * Activate places it 2.5 units below the target and starts BornForBattle, which lifts it over the
 * user's skill animation length. Deactivate snaps it to the target, stops the rise and starts
 * KillThemAll. KillThemAll chooses each fixed step between attacking, chasing, walking back to the
 * user and idling, applies damage halfway through each attack, and finally parks the unit at
 * m_FarAwayPosition.
 */
using UnityEngine;

public class SCDiablo : PlayerSkillComponent {

    public AudioClip m_SlashSound;

    private MovementMotor m_Motor;
    private Animation m_Ani;
    private Rigidbody m_Rigid;
    private ParticleSystem m_Eff;
    private AudioSource m_Sound;

    /// <summary>
    /// Shared countdown: it holds the seconds left of the rise in BornForBattle, then Deactivate
    /// resets it to the skill duration for KillThemAll.
    /// </summary>
    private float duration;
    /// <summary>
    /// Length of the attack clip; each attack blocks new decisions for this long, and its damage
    /// lands once attackDelay falls below half of it.
    /// </summary>
    private float attackTime;
    private float attackDelay;
    /// <summary>
    /// How deep below ground the unit starts and how far it rises.
    /// </summary>
    private float height;
    /// <summary>
    /// Reused as the rising unit's position during BornForBattle and as a normalized movement
    /// direction in KillThemAll.
    /// </summary>
    private Vector3 direction;

    public override void Generate() {
        base.Generate();
        // Untagging the root means FindWeapon cannot return the root itself, so the particle
        // system comes from the first descendant tagged Weapon.
        m_MainEffect.tag = "Untagged";
        m_MainEffect.localPosition = m_FarAwayPosition;
        m_Eff = FindWeapon(m_MainEffect).GetComponent<ParticleSystem>();
        m_Motor = m_MainEffect.GetComponent<MovementMotor>();
        m_Motor.m_Rigidbody = m_MainEffect.rigidbody;
        m_Ani = m_MainEffect.animation;
        m_Rigid = m_MainEffect.rigidbody;
        m_Sound = audio;
        attackTime = m_Ani["attack"].length;
        m_Ani["walk"].speed = 2;
        height = 2.5f;
    }

    public override void Activate() {
        base.Activate();
        user.EnableController = false;
        user.DoAction(m_SkillName, WrapMode.Once);//For animation to look more cool
        // The start point takes the target's x and z with y set to -height, i.e. 2.5 units below
        // it.
        direction = m_TargetObj.position;
        direction.y = -height;
        m_MainEffect.localPosition = direction;
        motor.Freeze();
        StartCoroutine("BornForBattle");
    }

    public override void Deactivate() {
        // Snapping to the target ends the rise even if BornForBattle has not finished; it is
        // stopped before duration and direction are reused, because both coroutines write them.
        m_MainEffect.localPosition = m_TargetObj.position;
        duration = m_Data.SkillDuration;
        attackDelay = 0f;
        StopCoroutine("BornForBattle");
        StartCoroutine(KillThemAll());
    }

    public override float GetDuration() {
        return user.m_Animation[m_SkillName].length;
    }

    private System.Collections.IEnumerator BornForBattle() {
        duration = GetDuration();
        // Per-step climb: a 1 s animation with a 0.02 s fixed step gives 2.5 / 1 * 0.02 = 0.05
        // units per step, reaching y = 0 after 50 steps.
        float raiseRate = height / duration * Time.fixedDeltaTime;
        while (duration > 0) {
            direction.y += raiseRate;
            m_MainEffect.localPosition = direction;
            yield return new WaitForFixedUpdate();
            duration -= Time.fixedDeltaTime;
        }
    }

    private System.Collections.IEnumerator KillThemAll() {
        float animationTime = 0f;
        // False while an attack's hit is still pending, so each attack applies its damage once.
        bool isAttacked = true;
        while (duration > 0 && user.CState != CharState.Dead) {
            // New decisions are made only when no attack is running; targets are scanned in list
            // order, and the first one in attack or chase range ends the scan with break.
            if (attackDelay <= 0) {
                if (targets.Count == 0) {
                    m_Rigid.isKinematic = true;
                    m_Motor.movementSpeed = 0;
                    m_Ani.wrapMode = WrapMode.Loop;
                    m_Ani.CrossFade("idle");
                } else {
                    for (int i = 0; i < targets.Count; i++) {
                        if (targets[i] != null && targets[i].CState != CharState.Dead) {
                            // Attack range in squared units is 5 + Size², so a target of Size 1
                            // must be within sqrt(6) ≈ 2.45 units.
                            if ((m_MainEffect.localPosition - targets[i].m_Transform.localPosition).sqrMagnitude <= 5f + targets[i].Size * targets[i].Size) {
                                attackDelay = attackTime;
                                isAttacked = false;
                                m_Ani.wrapMode = WrapMode.Once;
                                m_Ani.Play("attack");
                                m_MainEffect.LookAtTarget(targets[i].m_Transform.localPosition);
                                m_Rigid.isKinematic = true;
                                m_Motor.movementSpeed = 0;
                                m_Eff.Play();
                                break;
                            } else if ((m_MainEffect.localPosition - targets[i].m_Transform.localPosition).sqrMagnitude <= 85f) {
                                direction = (targets[i].m_Transform.localPosition - m_MainEffect.localPosition).normalized;
                                m_Ani.wrapMode = WrapMode.Loop;
                                m_Ani.CrossFade("walk");
                                m_Rigid.isKinematic = false;
                                m_Motor.movementDirection = direction;
                                m_Motor.movementSpeed = 5;
                                break;
                            } else {
                                // Farther than sqrt(5) ≈ 2.24 units from the user, the unit walks
                                // back, unless an idle clip is still counting down. This branch
                                // has no break, so a later target in range can still override it
                                // in the same scan.
                                if ((m_MainEffect.localPosition - user.m_Transform.localPosition).sqrMagnitude > 5 && animationTime <= 0) {
                                    direction = (user.m_Transform.localPosition - m_MainEffect.localPosition).normalized;
                                    m_Ani.wrapMode = WrapMode.Loop;
                                    m_Ani.CrossFade("walk");
                                    m_Rigid.isKinematic = false;
                                    m_Motor.movementDirection = direction;
                                    m_Motor.movementSpeed = 5;
                                } else {
                                    if (animationTime <= 0) {
                                        m_Rigid.isKinematic = true;
                                        m_Motor.movementSpeed = 0;
                                        m_Ani.wrapMode = WrapMode.Loop;
                                        m_Ani.CrossFade("idle");
                                        // animationTime holds off both idling again and walking
                                        // home until the idle clip has played through.
                                        animationTime = m_Ani["idle"].length;
                                    }
                                }
                            }
                        }
                    }
                }
            } else if (attackDelay < attackTime / 2 && !isAttacked) {
                isAttacked = true;
                for (int i = 0; i < targets.Count; i++) {
                    if (targets[i] != null && !targets[i].isInvulnerable) {
                        // Hit zone: squared distance within 20 + Size², and within 90 degrees of
                        // the unit's facing, so only targets in front are struck.
                        if ((m_MainEffect.localPosition - targets[i].m_Transform.localPosition).sqrMagnitude <= 20f + targets[i].Size * targets[i].Size) {
                            float angle = Vector3.Angle(targets[i].m_Transform.localPosition - m_MainEffect.localPosition, m_MainEffect.forward);
                            if (angle < 90) {
                                //Hit it right now, baby.
                                m_Sound.PlayOneShot(m_SlashSound);
                                // Damage scales with level: 50 at level 1, 100 at level 2, 150 at
                                // level 3.
                                DamageSystem.PlayerDealDamage(user, targets[i], -1, 50 + 50 * (m_Data.Level - 1));
                                targets[i].Break(m_MainEffect.localPosition);
                            }
                        }
                    }
                }
            }
            yield return new WaitForFixedUpdate();
            duration -= Time.fixedDeltaTime;
            if (attackDelay > 0) {
                attackDelay -= Time.fixedDeltaTime;
            }
            if (animationTime > 0) {
                animationTime -= Time.fixedDeltaTime;
            }
        }
        // The unit is parked when the time runs out or the user dies.
        m_MainEffect.localPosition = m_FarAwayPosition;
    }

    /// <summary>
    /// Depth-first search that checks a node before its children and returns the first transform
    /// tagged Weapon, or null when there is none.
    /// </summary>
    private Transform FindWeapon(Transform parent) {
        if (parent.CompareTag("Weapon")) {
            return parent;
        } else {
            foreach (Transform child in parent) {
                Transform weapon = FindWeapon(child);
                if (weapon != null) {
                    return weapon;
                }
            }
        }
        return null;
    }
}
