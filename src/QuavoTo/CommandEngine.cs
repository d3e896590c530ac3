using UnityEngine;

namespace QuavoTo
{
	/// <summary>
	/// The running story: the manifest its assets come from (null for a bare script) and the thread playing it.
	/// </summary>
	public class CommandEngine : MonoBehaviour
	{
		public QuavoToManifest Manifest;
		public CommandThread Thread;
	}
}
