using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace QuavoTo
{
	/// <summary>The app's own flow between its scenes.</summary>
	public class AppManager : SingletonMonoBehaviour<AppManager>
	{
		/// <summary>The app's resource provider: files by their paths (what DownloadManager caches, the drama assets).</summary>
		void Awake()
		{
			ResourcesProvider.provider = new GameResProvider();
		}

		/// <summary>The main scene: the PC build's main menu, or the store app's screens.</summary>
		public void OpenFirstScene()
		{
			SceneManager.LoadScene(GlobalSceneManager.MAIN_SCENE);
		}

		/// <summary>Commands handed to the app (a deep link's host with its query), kept in the order they came.</summary>
		internal readonly Queue<KeyValuePair<string, Dictionary<string, string>>> m_commands = new Queue<KeyValuePair<string, Dictionary<string, string>>>();

		/// <summary>Keeps a command for the app; the code names no command yet, so none is handled.</summary>
		public void AddCommand(string command, Dictionary<string, string> query)
		{
			m_commands.Enqueue(new KeyValuePair<string, Dictionary<string, string>>(command, query));
		}
	}
}
