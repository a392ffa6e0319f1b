/*
 * Spawns pooled blood drops at a position, lets each fall and land with a random texture, and then
 * returns it to the pool. DropBlood starts one Drop coroutine per drop, and Drop uses the three
 * textures that Start loads.
 */
using UnityEngine;
using System.Collections;

public class BloodDropSystem : MonoSingleton<BloodDropSystem>
{
    public GameObject m_Blood;

    private Texture[] mainBlood = new Texture[3];
    void Start()
    {
        for(int i = 0;i < 3; i++)
            mainBlood[i] = Resources.Load("Effects/blood/blood-"+i) as Texture;
    }
    public void DropBlood(Vector3 position)
    {
        position.y = 1f;
        // Integer Random.Range excludes its upper bound, so 1 to 3 drops are spawned.
        int BLOOD_PRINT = UnityEngine.Random.Range(1,4);
        for(int i = 0;i<BLOOD_PRINT;i++)
        {
            Transform bloodTemp = PoolManager.Spawn(m_Blood).transform;
            bloodTemp.localPosition = position;
            bloodTemp.localRotation = m_Blood.transform.rotation;
            bloodTemp.Rotate(new Vector3(0,1,0),UnityEngine.Random.Range(0f,360f));
            StartCoroutine(Drop(bloodTemp));
        }
    }
    IEnumerator Drop(Transform blood)
    {
        Vector3 dir = new Vector3(UnityEngine.Random.Range(-0.1f,0.1f),-0.1f,UnityEngine.Random.Range(-0.1f,0.1f));
        float duration = 2.5f;
        while(true)
        {
            blood.localPosition += dir;
            // Falling 0.1 per fixed step from y = 1, a drop passes below 0.05 after about ten
            // steps and is then pinned at 0.05.
            if (blood.localPosition.y < 0.05f)
            {
                blood.SetPositionY(0.05f);
                blood.renderer.material.mainTexture = mainBlood[UnityEngine.Random.Range(0,3)];
                break;
            }
            yield return new WaitForFixedUpdate();
            duration -= Time.fixedDeltaTime;
        }
        // The 2.5 s budget also counts the fall, so each drop lives about 2.5 s in total before it
        // is despawned.
        while(duration > 0f)
        {
            yield return new WaitForFixedUpdate();
            duration -= Time.fixedDeltaTime;
        }
        PoolManager.Despawn(blood.gameObject);
    }
}
