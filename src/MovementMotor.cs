/*
 * Pushes a rigidbody toward a target velocity and turns it toward a facing direction each physics
 * step. The facing direction falls back to the movement direction. Freeze, FreezeMovement,
 * FreezeRotation and Reset set the constraints and the flags that FixedUpdate checks.
 */
using UnityEngine;

public class MovementMotor : MonoBehaviour {

	[HideInInspector]
	public Rigidbody m_Rigidbody;

	[HideInInspector]
	public Vector3 facingDirection = Vector3.zero;

	[HideInInspector]
	public Vector3 movementDirection;
	[HideInInspector]
	public float turningSpeed = 500f;
	
	[HideInInspector]
	public float movementSpeed = 5f;

	[HideInInspector]
	public bool freezeRotation;

	private float movementSnappiness = 50f;

	private Vector3 velocity, faceDir;

	private bool isFreeze;

	void FixedUpdate()
	{
		if(!isFreeze)
		{
			if(!m_Rigidbody.isKinematic)
			{
				if(movementSpeed > 0)
				{
					// The force is the gap between target and current velocity, scaled by
					// snappiness and applied as acceleration. For example, a target of 5 and a
					// current speed of 3 give 100 units/s²; with a 0.02 s step, that closes the
					// gap in one step.
					velocity = (movementDirection * movementSpeed) - m_Rigidbody.velocity;
					
					m_Rigidbody.AddForce(velocity * movementSnappiness, ForceMode.Acceleration);
				}
				else if(m_Rigidbody.velocity != Vector3.zero)
				{
					// At zero or negative speed this brakes against the current velocity. It uses
					// the default force mode, so unlike the branch above it depends on mass.
					m_Rigidbody.AddForce(-m_Rigidbody.velocity * movementSnappiness);
				}
				
				if(!freezeRotation)
				{
					faceDir = facingDirection;
					if (faceDir == Vector3.zero)
						faceDir = movementDirection;
					
					// Turning is capped at turningSpeed degrees per second: at 500 with a 0.02 s
					// step, that is 10 degrees per step.
					if (faceDir != Vector3.zero)
						m_Rigidbody.rotation = Quaternion.RotateTowards(m_Rigidbody.rotation, Quaternion.LookRotation(faceDir), Time.fixedDeltaTime * turningSpeed);
				}
			}
		}
	}

	public void Freeze()
	{
		m_Rigidbody.constraints = RigidbodyConstraints.FreezeAll;
		isFreeze = true;
	}

	public void FreezeMovement()
	{
		isFreeze = false;
		freezeRotation = false;
		m_Rigidbody.constraints = RigidbodyConstraints.FreezeAll & ~RigidbodyConstraints.FreezeRotationY;
	}
	
	public void FreezeRotation()
	{
		isFreeze = false;
		freezeRotation = true;
		m_Rigidbody.constraints = RigidbodyConstraints.FreezeAll & ~RigidbodyConstraints.FreezePositionX & ~RigidbodyConstraints.FreezePositionZ;
	}

	public void Reset()
	{
		isFreeze = false;
		freezeRotation = false;
		// This frees x and z position and yaw, which together are what FreezeMovement and
		// FreezeRotation each leave free.
		m_Rigidbody.constraints = RigidbodyConstraints.FreezeAll & ~RigidbodyConstraints.FreezePositionX & ~RigidbodyConstraints.FreezePositionZ & ~RigidbodyConstraints.FreezeRotationY;
	}
}
