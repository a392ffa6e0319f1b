using UnityEngine;

/// <summary>
/// The game's scene singleton base: Instance finds the live component (making one if none exists),
/// isInstanced only looks. Resolved lazily, so subclasses need no base Awake.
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

	// The cached instance while it lives (even if deactivated since), else the first live one.
	private static T Find() {
		if (m_Instance == null) {
			m_Instance = (T)Object.FindObjectOfType(typeof(T));
		}
		return m_Instance;
	}
}
