using UnityEngine;

/// <summary>
/// Gives this renderer its own material with a chosen render queue, to order particles against NGUI
/// widgets.
/// </summary>
public class SetRenderQueue : MonoBehaviour {

	private Material mMat;
	public int renderQueue = 3000;

	private void Start()
	{
		Renderer rend = renderer;
		if (rend == null) {
			ParticleSystem particles = GetComponent<ParticleSystem>();
			if (particles != null) rend = particles.renderer;
		}

		if (rend != null) {
			// use a private copy so the shared material keeps its queue
			mMat = new Material(rend.sharedMaterial);
			mMat.renderQueue = renderQueue;
			rend.material = mMat;
		}
	}

	private void OnDestroy()
	{
		// A material created with new Material is not freed along with the object, so it is
		// destroyed here.
		if (mMat != null) Destroy(mMat);
	}
}
