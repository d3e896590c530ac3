// The host's part of the store app's main scene (`--store`): the UI root with UIManager, its UI camera, the screen
// container, the footer, the modal layer (GameUIManager) and the event system, built in code.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuavoTo.Player
{
	public static class StoreScene
	{
		/// <summary>With `--store`, the main scene is the store app's.</summary>
		public static void Register(string[] args)
		{
			if (args.Contains("--store"))
				EngineHost.RegisterScene(GlobalSceneManager.MAIN_SCENE, Build);
		}

		/// <summary>The UI camera shows screen pixels as world units; the first screen is the Top screen.</summary>
		public static void Build()
		{
			var root = new GameObject("UIManager");
			Scenes.AddTouchParticles(root);
			var ui = root.AddComponent<UIManager>();
			var cam = new GameObject("UICamera") { tag = "MainCamera" }.AddComponent<Camera>();
			cam.transform.SetParent(root.transform, false);
			cam.transform.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, -10f);
			cam.orthographicSize = Screen.height / 2f;
			ui.UICamera = cam;
			ui.ScreenContainer = root.transform.AddChildGameObjectComponent<RectTransform>("Screens");
			GNUIManager.LoadUIBase("Prefabs/Footers/DefaultFooter", root.transform);
			new GameObject("GameUIManager").AddComponent<GameUIManager>();
			new GameObject("EventSystem").AddComponent<EventSystem>();
			UIManager.ChangeScreen("Prefabs/Screens/TopScreen");
		}
	}
}
