/*
 * Defense buff. While active, user.Passive.BuffDef holds DefMult, and Remove sets it back to 1.
 * The motor is frozen after the base cast.
 */
using UnityEngine;

public class SCStoneArmor : SCBuff
{	
	public override void Generate()
	{
		base.Generate();
		user.Passive.BuffDef = 1;
	}
	
	public override void Activate()
	{
		base.Activate();
		user.Passive.BuffDef = m_Data.DefMult;
		motor.Freeze();
	}
	
	protected override void Remove()
	{
		user.Passive.BuffDef = 1;
		base.Remove();
	}
}
