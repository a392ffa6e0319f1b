/*
 * Drives a ranged attacker that throws one of three reusable energy balls per attack. LoadOrbs
 * must run before any attack: it attaches hand orb effects chosen by the item's star count and
 * creates the balls and explosion objects, parked at m_InitPos. ActiveEffect picks a free ball,
 * places it at a hand chosen by attack order and starts FireProjectile. FireProjectile moves the
 * ball each physics step while its isTrigger flag stays false, for up to the given time, then
 * explodes it and damages nearby targets.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class WitchController : MonoBehaviour
{
    /// <summary>
    /// This is the parking position for idle balls and explosions; each ball returns here after it
    /// explodes.
    /// </summary>
    private Vector3 m_InitPos = new Vector3(77, 77, 77);

    public Player m_Player;
    public Transform m_HandLeft;
    public Transform m_HandRight;
    public AudioClip m_AudioFire;

	private Transform[] m_Balls;
	private Transform[] m_Bombs;
	private PwpProjectile[] m_Triggers;
    private Quaternion[] m_Quaternions;
    private ParticleSystem[] m_Explosions;
    private List<Character> Targets;

    private void Awake()
    {
        m_Balls = new Transform[3];
        m_Bombs = new Transform[3];
        m_Triggers = new PwpProjectile[3];
        m_Quaternions = new Quaternion[3];
        m_Explosions = new ParticleSystem[3];

        m_Player.m_Animation["break"].speed = 2f;
    }

    private void Start()
    {
        // Opponents target only the scene's player. Otherwise the Global.m_Enemies list itself is
        // used, so later changes to that list are seen here.
        if (m_Player.CType == CharType.Opponent)
        {
            Targets = new List<Character>();
            Targets.Add(GameScene.Instance.getPlayer);
        }
        else
        {
            Targets = Global.m_Enemies;
        }
    }

    public void ActiveEffect()
    {
        // The search starts at the slot for the attack order (orders 1 to 3 give slots 0 to 2) and
        // wraps around. With order 2 and slot 1 busy, it tries slot 2 and then slot 0. An
        // isTrigger value of true marks a free ball.
        int index = m_Player.AtkOrder - 1;

        while (!m_Triggers[index].isTrigger)
        {
            ++index;
            if (index > 2)
            {
                index = 0;
            }
        }

        // The rotation uses the quaternion stored for the attack order, not for the chosen slot;
        // LoadOrbs sets all three to the prefab's rotation.
        m_Balls[index].rotation = m_Player.m_Transform.rotation * m_Quaternions[m_Player.AtkOrder - 1];
        // Clearing the flag reserves the ball, so the next call skips it and the flight loop in
        // FireProjectile runs.
        m_Triggers[index].isTrigger = false;
        if (m_Player.AtkOrder == 1)
        {
            m_Balls[index].localPosition = m_HandLeft.position;
        }
        else if (m_Player.AtkOrder == 2)
        {
            m_Balls[index].localPosition = m_HandRight.position;
        }
        else if (m_Player.AtkOrder == 3)
        {
            m_Balls[index].localPosition = (m_HandLeft.position + m_HandRight.position) / 2;
        }
        m_Player.m_GOAudioFootsteps.PlayOneShot(m_AudioFire);
        // The flight lasts up to 1 second, using a step vector of forward times AttackSpeed times
        // 0.3.
        StartCoroutine(FireProjectile(index, 1f, m_Player.m_Transform.forward * m_Player.AttackSpeed * 0.3f));
    }

    public void LoadOrbs(Item orb)
    {
        Transform orb_Left;
        Transform orb_Right;
        // Four stars or more pick an orb prefab named by the rarity conversion; fewer stars use
        // Common.
        if (orb.Star >= 4)
        {
            orb_Left = Instantiate(Resources.Load("Prefabs/WeaponEffects/Witch/" + orb.Star.ConvertStarToRarityNoColor(), typeof(Transform))) as Transform;
            orb_Right = Instantiate(Resources.Load("Prefabs/WeaponEffects/Witch/" + orb.Star.ConvertStarToRarityNoColor(), typeof(Transform))) as Transform;
        }
        else
        {
            orb_Left = Instantiate(Resources.Load("Prefabs/WeaponEffects/Witch/" + "Common", typeof(Transform))) as Transform;
            orb_Right = Instantiate(Resources.Load("Prefabs/WeaponEffects/Witch/" + "Common", typeof(Transform))) as Transform;
        }
        orb_Left.parent = m_HandLeft;
        orb_Right.parent = m_HandRight;
        orb_Left.localPosition = orb_Left.position;
        orb_Right.localPosition = orb_Right.position;

        Transform ball = Resources.Load("Prefabs/Weapons/Witch/Projectiles/EnergyBall", typeof(Transform)) as Transform;
       	Transform bomb = Resources.Load("Prefabs/Effects/Explosion", typeof(Transform)) as Transform;
        // Three balls match the three attack orders. Each ball's PwpProjectile gets the player as
        // user and starts free.
        for (int i = 0; i < 3; ++i)
        {
            m_Balls[i] = Instantiate(ball, m_InitPos, ball.rotation) as Transform;
        	m_Triggers[i] = m_Balls[i].GetComponent<PwpProjectile>();
        	m_Triggers[i].user = m_Player;
        	m_Triggers[i].isTrigger = true;
            m_Quaternions[i] = ball.rotation;
            m_Bombs[i] = Instantiate(bomb) as Transform;
            m_Bombs[i].localPosition = m_InitPos;
            m_Explosions[i] = m_Bombs[i].GetComponent<ParticleSystem>();
        }
    }

    private IEnumerator FireProjectile(int index, float time, Vector3 direction)
    {
        // time drops by fixedDeltaTime each step, so with 0.02 s steps a flight lasts about 50
        // steps, unless the flag becomes true first.
        while (time > 0f && !m_Triggers[index].isTrigger)
        {
            m_Balls[index].Move(direction, true);
            time -= Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }

        // Setting the flag frees the slot. The explosion and the damage both happen where the ball
        // stopped, and only then is the ball parked again.
        m_Triggers[index].isTrigger = true;
        m_Bombs[index].localPosition = m_Balls[index].localPosition;
        m_Explosions[index].Play();
        Explode(m_Balls[index].localPosition);
        m_Balls[index].localPosition = m_InitPos;
    }

    private void Explode(Vector3 pos)
    {
        for (int i = 0; i < Targets.Count; ++i)
        {
            if (Targets[i] != null && !Targets[i].isInvulnerable)
            {
                // A target is hit when it lies within 3 units of the explosion, which is a squared
                // distance of 9. For example, offsets of 2 and 2 give 8, which hits. Null and
                // invulnerable targets are skipped.
                if ((pos - Targets[i].m_Transform.localPosition).sqrMagnitude <= 9f)
                {
                    DamageSystem.PlayerDealDamage(m_Player, Targets[i], -1, 0);
                    Targets[i].Break(pos);
                }
            }
        }
    }
}
