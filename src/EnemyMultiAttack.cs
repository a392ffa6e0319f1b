/*
 * Turns one attack into a timed series of hits: DealDamage starts MultipleAttack, which calls
 * SingleAttack numberOfAtk times, atkDelay apart.
 */
using System.Collections;
using UnityEngine;

public class EnemyMultiAttack : Mob
{
	protected float atkDelay;
	protected float atkSeparateFactor;
	protected int numberOfAtk;

	protected override void _Awake()
	{
		base._Awake();
		// Computed once here, so later speed changes do not affect it: factor 0.5 with a 1.2 s
		// clip at speed 1 gives 0.6 s.
		atkDelay = atkSeparateFactor * m_Animation["attack"].length / m_Animation["attack"].speed;
	}

	protected override void DealDamage()
	{
		StartCoroutine(MultipleAttack(numberOfAtk));
	}
	
	protected IEnumerator MultipleAttack(int numOfSpin)
	{
		for (int s = 0; s < numOfSpin; ++s)
		{
			// Stops the series if the enemy has left the Attack state; EndAttack still runs
			// afterwards.
			if (CState != CharState.Attack)
			{
				break;
            }
            SingleAttack();
            yield return new WaitForSeconds(atkDelay);
		}
        EndAttack();
	}

	protected virtual void SingleAttack()
	{
		base.DealDamage();
	}

	protected virtual void EndAttack()
	{}
}
