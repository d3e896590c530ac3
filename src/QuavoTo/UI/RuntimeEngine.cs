using System;
using System.Collections.Generic;
using System.Linq;
using QuavoTo;
using UnityEngine;

namespace RuntimeEngine
{
	/// <summary>
	/// The app's screens, headers, footer and modals outside the game, on the scene's UI camera: a screen is a view
	/// under the screen container (loaded once, then kept) holding its header; the scene's footer stays below them.
	/// </summary>
	public class UIManager : QuavoTo.SingletonMonoBehaviour<UIManager>
	{
		public Camera UICamera;
		public Transform ScreenContainer;

		private readonly Dictionary<string, GNUIBase> m_screens = new Dictionary<string, GNUIBase>();
		private readonly List<KeyValuePair<string, IDictionary<string, object>>> m_history = new List<KeyValuePair<string, IDictionary<string, object>>>();

		/// <summary>Shows the screen at that path with its header (each Init again with the data) and hides the others.</summary>
		public static GNUIBase ChangeScreen(string path, IDictionary<string, object> data = null)
		{
			Instance.m_history.Add(new KeyValuePair<string, IDictionary<string, object>>(path, data));
			return Instance.Show(path, data);
		}

		public static GNUIBase FindScreen(string path)
		{
			GNUIBase screen;
			return Instance.m_screens.TryGetValue(path, out screen) ? screen : null;
		}

		/// <summary>Goes back to the screen shown before the current one.</summary>
		public static void OnBackWindow()
		{
			var history = Instance.m_history;
			if (history.Count < 2)
				return;
			history.RemoveAt(history.Count - 1);
			Instance.Show(history[history.Count - 1].Key, history[history.Count - 1].Value);
		}

		/// <summary>A modal over the screens (GameUIManager's modal layer).</summary>
		public static GNUIBase ShowModal(string name, IDictionary<string, object> data = null, Action onHide = null, bool keepOthers = false)
		{
			return GameUIManager.ShowModal<GNUIBase>(name, data, onHide, keepOthers);
		}

		/// <summary>The drama's product page (it asks the server for the drama).</summary>
		public static void OpenDramaPage(int dramaId)
		{
			ChangeScreen("Prefabs/Screens/ProductScreen", new Dictionary<string, object> { { "DramaId", dramaId } });
		}

		public static void OpenEpisodePage(int episodeId)
		{
			var episode = MasterDataManager.Instance.GetEpisodeMasterData(episodeId);
			ChangeScreen("Prefabs/Screens/EpisodeScreen", new Dictionary<string, object> { { "EpisodeMasterData", episode } });
		}

		private GNUIBase Show(string path, IDictionary<string, object> data)
		{
			GNUIBase screen;
			if (!m_screens.TryGetValue(path, out screen) || screen == null)
			{
				screen = m_screens[path] = GNUIManager.LoadUIBase(path, ScreenContainer, data);
			}
			else
			{
				GNUIManager.InitialiseUI(screen, data);
			}
			foreach (var other in m_screens.Values.Where(s => s != null))
				other.gameObject.SetActive(other == screen);
			foreach (var header in screen.GetComponentsInChildren<GNUIHeader>(true))
				GNUIManager.InitialiseUI(header);
			return screen;
		}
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
