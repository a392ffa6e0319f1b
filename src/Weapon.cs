using UnityEngine;

// Trigger script on a weapon, skill effect or projectile collider: isTrigger goes true once it touches what its user targets.
public class Weapon : MonoBehaviour
{
	public Character user;
	public bool isTrigger;
	public Collider m_Collider;

	protected virtual void OnTriggerEnter(Collider other)
	{
		if (user != null && other.CompareTag(user.TargetTag))
		{
			isTrigger = true;
		}
	}
}
