/*
 * Any instance removes its own GameObject at once when it wakes.
 */
using UnityEngine;

namespace QuavoTo
{
	public class GlobalDebugUI : SingletonMonoBehaviour<GlobalDebugUI>
	{
		void Awake()
		{
			DestroyImmediate(gameObject);
		}
	}

}
