/*
 * Base for ranged enemies: each enemy instantiates one projectile in _Start and reuses it for
 * every shot. An extra m_Delay cooldown of DELAY_TIME_ATK seconds gates Attack. AttackTrigger
 * places the projectile at the weapon after the pre-atk point, and subclasses move it in Shot.
 */
using UnityEngine;

public class EnemyRange : Mob
{
	public Transform 	ProjectilePrefab = null;
	protected Transform m_Projectile = null;
	/// <summary>
	/// Starting rotation of the projectile instance, combined with the enemy's rotation when a shot
	/// is fired.
	/// </summary>
	protected Quaternion m_Quaternion;
	protected EwpProjectile m_ProjectileTrigger = null;

	protected float 	DELAY_TIME_ATK = 0f;
	protected float 	m_Delay = 0f;
	/// <summary>
	/// Parking position for the projectile while it is not in flight.
	/// </summary>
	protected Vector3 	m_InitPos = new Vector3(77f, 77f, 77f);

	protected override void _Awake()
	{
		base._Awake();
		EnableAttack = true;
	}

	protected override void _Start()
	{
		base._Start();
		// Creates the projectile only once per enemy.
		if(m_Projectile == null)
		{
			m_Projectile = Instantiate(ProjectilePrefab, m_InitPos, ProjectilePrefab.rotation) as Transform;
			m_Quaternion = m_Projectile.rotation;
			m_ProjectileTrigger = m_Projectile.GetComponent<EwpProjectile>();
			m_ProjectileTrigger.user = this;
			m_Projectile.gameObject.SetActive(false);
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if(m_Projectile != null)
		{
			m_Projectile.gameObject.SetActive(true);
		}
	}

	private void OnDisable()
	{
		if(m_Projectile != null)
		{
			m_Projectile.gameObject.SetActive(false);
            m_Projectile.localPosition = m_InitPos;
        }
    }

    public override void _Update()
	{
		if (m_Delay > 0f)
			m_Delay -= Time.deltaTime;
		base._Update();
	}
	
	public override void Attack()
	{
		if (m_Delay <= 0f)
		{
			m_Delay = DELAY_TIME_ATK;
			base.Attack();
		}
		else if (m_DisableAttackTime <= 0f)
		{
			// While the shot cooldown runs, the enemy idles unless its attack is disabled.
			DoAction("idle", WrapMode.Loop);
		}
	}

	protected override void AttackTrigger()
	{
		if (!m_DidAttack && CurrentAttackTime < AttackTime - m_TimeAttackPoint)
		{
            m_DidAttack = true;
			m_Projectile.localPosition = weapon.position;
			m_Projectile.rotation = m_Transform.rotation * m_Quaternion;
			Shot();
			m_Audio.PlayOneShot(m_AudioAttack);
		}
	}

	protected virtual void Shot()
	{}

	public override void SetCoopComponent()
	{
		Destroy(GetComponent(typeof(EnemyTrigger)));
		CoopEnemyTrigger cTrigger = gameObject.AddComponent<CoopEnemyTrigger>();
		cTrigger.user = this;

		if (m_Projectile != null)
		{
			Destroy(m_Projectile.GetComponent(typeof(EwpProjectile)));
			// Assigned to an EwpProjectile field, so the co-op projectile is of that type.
			m_ProjectileTrigger = m_Projectile.gameObject.AddComponent<CoopEnemyProjectile>();
			m_ProjectileTrigger.user = this;
		}
	}
}
