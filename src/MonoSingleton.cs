using UnityEngine;

/// <summary>
/// The game's scene singleton base: Instance finds the live component (making one if none exists),
/// isInstanced only looks. Registered at Awake when the subclass has none of its own, else resolved lazily.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
	private static T m_Instance;

	public static bool isInstanced {
		get { return Find() != null; }
	}

	public static T Instance {
		get {
			if (Find() == null) {
				m_Instance = new GameObject(typeof(T).Name).AddComponent<T>();
			}
			return m_Instance;
		}
	}

	// So one deactivated before anyone asked for it (QuestSystem in a Game-* scene) is still found.
	protected void Awake() {
		if (m_Instance == null) {
			m_Instance = (T)this;
		}
	}

	// The cached instance while it lives (even if deactivated since), else the first live one.
	private static T Find() {
		if (m_Instance == null) {
			m_Instance = (T)Object.FindObjectOfType(typeof(T));
		}
		return m_Instance;
	}
}
