// Stand-in for the Unity engine: the mouse cursor's lock state (the editor bridge frees it).
namespace UnityEngine
{
	public enum CursorLockMode { None, Locked, Confined }

	public static partial class Cursor
	{
		public static CursorLockMode lockState { get; set; }
	}
}
