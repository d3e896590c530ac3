/*
 * Thin static getters over Unity's Screen; aspect is a float division, so 1920×1080 gives about
 * 1.78.
 */
using UnityEngine;

namespace QuavoTo
{
	/// <summary>The screen's size in pixels.</summary>
	public static class ScreenUtil
	{
		public static int width { get { return Screen.width; } }
		public static int height { get { return Screen.height; } }
		public static float aspect { get { return (float)Screen.width / Screen.height; } }
	}
}
