/*
 * Attack buff. While active, user.Passive.BuffAtk is DamageMult minus 1 (1.5 gives 0.5), and
 * Remove sets it back to 0.
 */
using UnityEngine;

public class SCLionHeart : SCBuff
{	
	public override void Generate()
	{
		base.Generate();
		user.Passive.BuffAtk = 0;
	}
	
	public override void Activate()
	{
		base.Activate();
		user.Passive.BuffAtk = m_Data.DamageMult - 1;
		motor.Freeze();
	}
	
	protected override void Remove()
	{
		user.Passive.BuffAtk = 0;
		base.Remove();
	}
}
