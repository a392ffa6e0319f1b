/*
 * Three-hit mob whose hits fall a third of an attack clip apart, each playing the attack sound and
 * effect.
 */
using UnityEngine;

public class EnemyFourArms : EnemyMultiAttack
{
	public ParticleSystem m_AtkEff = null;
	
	protected override void _Awake()
	{
        atkSeparateFactor = 0.33f;
        numberOfAtk = 3;
		base._Awake();
	}

	public override EnemyData GetSetting()
	{
		return ModelEnemy.GetEnemyConfig("FourArms", Level);
	}

	protected override void SingleAttack()
	{
		base.SingleAttack();
		m_Audio.PlayOneShot(m_AudioAttack);
		m_AtkEff.Play();
	}
}
