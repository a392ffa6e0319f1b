/*
 * Releases a swarm of spirits around the user that wander, home in on targets and explode.
 * Generate creates and parks the spirits. Activate scatters them near the user with random
 * headings and their colliders off, then YourSoulIsMine drives them each fixed step. A spirit
 * whose isTrigger flag is set deals area damage and is parked; the others chase a nearby target,
 * return when far from the user, or drift randomly. Colliders switch on after 1 s, and spirits
 * that have not exploded are parked when the time runs out or the user dies.
 */
using UnityEngine;

public class SCSpirits : PlayerSkillComponent {

    private Spirit[] m_Spirits;
    private Transform[] m_Trans;
    private Vector3 direction;
    private float duration;
    /// <summary>
    /// Seconds until the spirit colliders are enabled; it also holds off homing until it reaches
    /// zero.
    /// </summary>
    private float delayActive;

    public override void Generate() {
        m_SkillName = m_SkillName.ToLower();
        // Integer division: levels 1 and 2 give 3 spirits, levels 3 to 5 give 4, and level 6 gives
        // 5.
        m_Spirits = new Spirit[3 + m_Data.Level / 3];
        m_Trans = new Transform[m_Spirits.Length];
        for (int i = 0; i < m_Spirits.Length; i++) {
            m_Spirits[i] = Instantiate(Resources.Load(Constants.EFFECT_PREFABS + "Skills/Spirit", typeof(Spirit))) as Spirit;
            m_Spirits[i].user = user;
            m_Spirits[i].m_Collider = m_Spirits[i].collider;
            m_Trans[i] = m_Spirits[i].transform;
            m_Trans[i].parent = transform;
            m_Trans[i].localPosition = m_FarAwayPosition;
        }
    }

    public override void Activate() {
        base.Activate();
        user.EnableController = false;
        user.DoAction(m_SkillName, WrapMode.Once);
        for (int i = 0; i < m_Spirits.Length; i++) {
            // Per-cast reset: clearing isTrigger and disabling the collider makes a spirit that
            // exploded in an earlier cast start again as a wanderer.
            m_Spirits[i].isTrigger = false;
            m_Spirits[i].m_Collider.enabled = false;
            // Random offset of up to 3 units on x and z around the user.
            m_Trans[i].localPosition = new Vector3(user.CurrentPosition.x + Random.Range(-3.0f, 3.0f), user.CurrentPosition.y, user.CurrentPosition.z + Random.Range(-3.0f, 3.0f));
            m_Trans[i].Rotate(Vector3.up, Random.Range(0, 360));
        }
        StartCoroutine(YourSoulIsMine());
    }

    public override float GetDuration() {
        return user.m_Animation[m_SkillName].length;
    }

    private System.Collections.IEnumerator YourSoulIsMine() {
        duration = m_Data.SkillDuration;
        delayActive = 1f;
        while (duration > 0 && user.CState != CharState.Dead) {
            for (int i = 0; i < m_Spirits.Length; i++) {
                if (m_Spirits[i].isTrigger) {//For each explosions
                    for (int j = 0; j < targets.Count; j++) {
                        if (targets[j] != null && !targets[j].isInvulnerable) {
                            // Blast check: a squared distance within 4 + Size, with Size not
                            // squared, so Size 1 gives a radius of sqrt(5) ≈ 2.24 units.
                            if ((m_Trans[i].localPosition - targets[j].m_Transform.localPosition).sqrMagnitude <= 2 * 2 + targets[j].Size) {
                                // Damage is the user's raw damage times the skill multiplier,
                                // truncated to an int.
                                DamageSystem.PlayerDealDamage(user, targets[j], -1, (int)(user.RawDamage * m_Data.DamageMult));
                                targets[j].Break(m_Trans[i].localPosition);
                            }
                        }
                    }
                    // The spirit is parked after its blast; its flag stays set, so the cleanup
                    // after the loop leaves it where it is.
                    m_Trans[i].localPosition = m_FarAwayPosition;
                } else {//For all spirits
                    bool isRandomMove = true;
                    // Until the 1 s delay ends, every spirit only drifts randomly.
                    if (delayActive <= 0) {
                        for (int j = 0; j < targets.Count; j++) {
                            if (targets[j] != null && targets[j].CState != CharState.Dead) {
                                //Monsters around, your destination
                                if ((m_Trans[i].localPosition - targets[j].m_Transform.localPosition).sqrMagnitude <= 5 * 5) {
                                    direction = (targets[j].m_Transform.localPosition - m_Trans[i].localPosition).normalized;
                                    m_Trans[i].LookAtTarget(targets[j].m_Transform.localPosition);
                                    m_Trans[i].Move(direction * 5 * Time.fixedDeltaTime, true);
                                    isRandomMove = false;
                                    break;
                                //Boss where you go?
                                } else if ((m_Trans[i].localPosition - user.m_Transform.localPosition).sqrMagnitude > 50) {
                                    direction = (user.CurrentPosition - m_Trans[i].localPosition).normalized;
                                    m_Trans[i].LookAtTarget(user.CurrentPosition);
                                    m_Trans[i].Move(direction * 5 * Time.fixedDeltaTime, true);
                                    isRandomMove = false;
                                    break;
                                }
                            }
                        }
                    }
                    //Setup a random target, follow it.
                    if (isRandomMove) {
                        // Random.Range with ints excludes the maximum, so each step turns between
                        // -10 and 9 degrees, then moves forward at 5 units per second.
                        m_Trans[i].Rotate(Vector3.up, Random.Range(-10, 10));
                        m_Trans[i].Move(m_Trans[i].forward * 5f * Time.fixedDeltaTime, true);
                    }
                }
            }
            yield return new WaitForFixedUpdate();
            duration -= Time.fixedDeltaTime;
            //Spirit is ready. dah.
            if (delayActive > 0) {
                delayActive -= Time.fixedDeltaTime;
                // Colliders are enabled once, on the step where delayActive crosses zero.
                if (delayActive <= 0) {
                    for (int i = 0; i < m_Spirits.Length; i++) {
                        m_Spirits[i].m_Collider.enabled = true;
                    }
                }
            }
        }
        //Time to die.
        for (int i = 0; i < m_Spirits.Length; i++) {
            if (!m_Spirits[i].isTrigger) {
                m_Trans[i].localPosition = m_FarAwayPosition;
            }
        }
    }
}
