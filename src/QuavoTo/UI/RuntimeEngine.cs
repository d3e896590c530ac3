using UnityEngine;

namespace RuntimeEngine
{
	/// <summary>The app's screens, headers, footer and modals outside the game, on the scene's UI camera.</summary>
	public class UIManager : QuavoTo.SingletonMonoBehaviour<UIManager>
	{
		public Camera UICamera;
	}

	/// <summary>A page header: shown above the current screen.</summary>
	public class GNUIHeader : QuavoTo.GNUIBase
	{
	}

	/// <summary>The footer below the screens.</summary>
	public class GNUIFooter : QuavoTo.GNUIBase
	{
	}
}
