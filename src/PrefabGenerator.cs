/*
 * Keeps a pool of m_Amount copies of a prefab. On Generate, it places them one at a time at random
 * points in the box from m_PosFrom to m_PosTo, with a random extra rotation, and plays each copy's
 * first-child animation. Spawns are spaced so they all start within m_Duration, and 1.5 s after
 * the last one every copy is parked again. Start must have run before Generate.
 */
using UnityEngine;
using System.Collections;

public class PrefabGenerator : MonoBehaviour
{
	/// <summary>
	/// This is the local offset where unused copies wait.
	/// </summary>
	private static readonly Vector3 m_FarAway = new Vector3(77, 77, 77);
	public GameObject m_Prefab;
	public int m_Amount;
	public float m_Duration;
	public Vector3 m_PosFrom;
	public Vector3 m_PosTo;
	public Vector3 m_Rot;
	private Vector3 randomRotation = Vector3.zero;
	private Transform[] m_Objects;
	private float gap;
	
	private void Start()
	{
		// Clamping to at least 1 also keeps the gap division from dividing by zero.
		m_Amount = m_Amount < 1 ? 1 : m_Amount;
		m_Objects = new Transform[m_Amount];
		// For example, a duration of 2 with 8 copies gives 0.25 s between spawns.
		gap = m_Duration / m_Amount;
		for (int i = 0; i < m_Amount; i++)
		{
			m_Objects[i] = Instantiate(m_Prefab.transform) as Transform;
			m_Objects[i].parent = transform;
			m_Objects[i].localPosition = m_FarAway;
			// Each prefab's first child needs an animation with a "fall" clip, which here plays at
			// 1.25 times speed.
			m_Objects[i].GetChild(0).animation["fall"].speed = 1.25f;
		}
	}

	public void Generate()
	{
		StartCoroutine(Spawn());
	}
	
	private IEnumerator Spawn()
	{
		for (int i = 0; i < m_Amount; i++)
		{
			randomRotation = new Vector3(Random.Range(-m_Rot.x, m_Rot.x), Random.Range(-m_Rot.y, m_Rot.y), Random.Range(-m_Rot.z, m_Rot.z));
			// Rotate adds to the current rotation, and the rotation is never reset, so the turns
			// accumulate over repeated Generate calls.
			m_Objects[i].Rotate(randomRotation, Space.World);
			m_Objects[i].localPosition = new Vector3(Random.Range(m_PosFrom.x, m_PosTo.x), Random.Range(m_PosFrom.y, m_PosTo.y), Random.Range(m_PosFrom.z, m_PosTo.z));
			m_Objects[i].GetChild(0).animation.Play();
			yield return new WaitForSeconds(gap);
		}
		// Every copy is parked 1.5 s after the last spawn.
		yield return new WaitForSeconds(1.5f);
		for (int i = 0; i < m_Amount; i++)
		{
			m_Objects[i].localPosition = m_FarAway;
		}
	}
}
