/*
 * When it hits a Player-tagged collider, it makes the firing enemy target the player indexed by
 * that collider's name, then deals damage.
 */
using UnityEngine;

public class CoopEnemyProjectile : EwpProjectile
{
	Enemy m_Enemy;

	void Start ()
	{
		m_Enemy = (Enemy)user;
	}

	protected override void OnTriggerEnter(Collider other) {
		if(other.CompareTag("Player"))
		{
			isTrigger = true;
			m_Enemy.SetTarget (Global.m_Players[int.Parse(other.name)]);
			m_Enemy.DealDamage("Player");
		}
	}
}
