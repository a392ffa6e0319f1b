/*
 * Taoist hit detection. On each combo hit it checks targets against a per-hit squared range and
 * cone, then damages them and tries to break them. Targets are the local player when the owner is
 * an Opponent, and the shared enemy list otherwise.
 */
using UnityEngine;
using System.Collections.Generic;

public class TaoistController : MonoBehaviour
{
	public Player m_Player;
	
	private List<Character> 	Targets;
	
	private float				m_Angle;
	
	/// <summary>
	/// Indexed by AtkOrder - 1: squared ranges of about 5.5, 5.9 and 7.1 units, and narrowing
	/// half-angles, so later hits reach farther but narrower.
	/// </summary>
	private float[]				m_Distances 	= new float[]{30, 35, 50};
	private float[]				m_Angles		= new float[]{35, 30, 15};
	
	private void Start()
	{
		if(m_Player.CType == CharType.Opponent)
		{
			Targets 		= new List<Character>();
			Targets.Add(MonoSingleton<GameScene>.Instance.getPlayer);
		}
		else
		{
			// Keeps a reference to the shared list, so enemies added later are included.
			Targets 		= Global.m_Enemies;
		}
	}
	
	public void DealDamage()
	{
		for(int i = 0; i < Targets.Count; i++)
		{
			if(Targets[i] != null && Targets[i].CState != CharState.Dead)
			{
				float	Distance 	= (Targets[i].m_Transform.localPosition - m_Player.m_Transform.localPosition).sqrMagnitude;

				if(Distance <= m_Distances[m_Player.AtkOrder - 1])
				{
					m_Angle 		= Vector3.Angle(Targets[i].m_Transform.localPosition - m_Player.m_Transform.localPosition, m_Player.m_Transform.forward);
					
					if(m_Angle < m_Angles[m_Player.AtkOrder - 1])
					{
						DamageSystem.PlayerDealDamage(m_Player, Targets[i], -1, 0);
	
						Targets[i].Break(m_Player.m_Transform.localPosition);
					}
				}
			}
		}
	}
}
