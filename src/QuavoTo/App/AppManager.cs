using UnityEngine.SceneManagement;

namespace QuavoTo
{
	/// <summary>The app's own flow between its scenes.</summary>
	public class AppManager : SingletonMonoBehaviour<AppManager>
	{
		/// <summary>The main scene: the PC build's main menu, or the store app's screens.</summary>
		public void OpenFirstScene()
		{
			SceneManager.LoadScene(GlobalSceneManager.MAIN_SCENE);
		}
	}
}
