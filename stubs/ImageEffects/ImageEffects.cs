// Stand-in for Unity Standard Assets' image effects (UnityStandardAssets.ImageEffects): camera components switched on and off; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class ImageEffectBase : MonoBehaviour
	{
	}

	public class Grayscale : ImageEffectBase
	{
	}

	public class SepiaTone : ImageEffectBase
	{
	}
}
