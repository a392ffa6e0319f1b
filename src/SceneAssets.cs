using UnityEngine;
using Kernys.Bson;

public class SceneAssets : MonoBehaviour
{
    public Material[] m_Materials;
    public Texture[] m_Textures;

    private void Start()
    {
        MemoryManager.Instance.ResetAtlas();
        // unlodad the ui in the ui scene that is not used.
        for (int i = 0; i < m_Materials.Length; ++i)
        {
            // Materials and textures are paired by index, so m_Textures needs at least as many
            // entries as m_Materials.
            if (m_Materials[i].mainTexture == null)
            {
                m_Materials[i].mainTexture = m_Textures[i];
            }
        }
        Resources.UnloadUnusedAssets();
    }
}
