using UnityEngine;

// Enemy weapon collider: a touched player (or escort carriage) takes the user's hit through DealDamage(tag).
public class EwpBasic : Weapon
{
	protected override void OnTriggerEnter(Collider other)
	{
		if (user != null && (other.CompareTag(user.TargetTag) || other.CompareTag("Carriage")))
		{
			isTrigger = true;
			user.DealDamage(other.tag);
		}
	}
}
