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
	}
}
