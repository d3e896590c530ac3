using UnityEngine;

namespace QuavoTo
{
	/// <summary>
	/// One live component of type T: Instance finds the first one in the scene (already in its own Awake),
	/// and creates one on a new GameObject when there is none. IsInstantiated asks without creating.
	/// </summary>
	public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T m_instance;

		public static T Instance
		{
			get
			{
				if (m_instance == null)
				{
					m_instance = FindObjectOfType<T>();
					if (m_instance == null)
						m_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
				return m_instance;
			}
		}

		public static bool IsInstantiated()
		{
			if (m_instance == null)
				m_instance = FindObjectOfType<T>();
			return m_instance != null;
		}
	}
}
