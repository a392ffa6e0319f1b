/*
 * Keeps a single holder of six UI materials across scene loads and can clear their textures.
 * ResetAtlas sets each material's mainTexture to null.
 */
using UnityEngine;

public class MemoryManager : MonoSingleton<MemoryManager>
{
    public Material m_PersonalMat;
    public Material m_MapMat;
    public Material m_MainMat;
    public Material m_IngameMat;
    public Material m_QuestMat;
    public Material m_BossMat;

    void Start()
    {
        MemoryManager[] instances = GameObject.FindObjectsOfType<MemoryManager>();
        // A copy placed in a later scene finds the kept one and removes its own GameObject.
        if (instances.Length > 1)
        {
            Destroy(this.gameObject);
            return;
        }

        DontDestroyOnLoad(this.gameObject);
    }

    public void ResetAtlas()
    {
        m_PersonalMat.mainTexture = null;
        m_MapMat.mainTexture = null;
        m_MainMat.mainTexture = null;
        m_IngameMat.mainTexture = null;
        m_QuestMat.mainTexture = null;
        m_BossMat.mainTexture = null;
    }
}
