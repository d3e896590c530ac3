using UnityEngine;

namespace GENIUS
{
	/// <summary>
	/// Settings of the PC standalone build: orientation, the intro movie and the menu music (Resources paths, empty for
	/// none), and the package name of the drama it plays.
	/// </summary>
	public class StandaloneConfigAsset : ScriptableObject
	{
		public bool isPortrait;
		public string introMovie;
		public string bgmMenu;
		public string packageName;
	}
}
