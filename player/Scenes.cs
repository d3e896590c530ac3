// The host's part of the scenes: the objects a Unity scene would hold, built in code.
using System;
using UnityEngine;

namespace QuavoTo.Player
{
	public static class Scenes
	{
		public static void Register(string[] args)
		{
			EngineHost.DebugBuild = Array.IndexOf(args, "--debug") >= 0;
			GameScene.Register(args);
			StoreScene.Register(args);
		}

		/// <summary>The first scene: the managers.</summary>
		public static void BuildFirst()
		{
			var managers = new GameObject("Managers");
			managers.AddComponent<FileIOManager>();
			managers.AddComponent<NetworkManager>();
			managers.AddComponent<ApiManager>();
			managers.AddComponent<MasterDataManager>();
			managers.AddComponent<UserDataManager>();
			managers.AddComponent<DownloadManager>();
			managers.AddComponent<DebugManager>();
			managers.AddComponent<DeeplinksManager>();
			UnityEngine.Object.DontDestroyOnLoad(managers);
			// Until the login scene joins: the login's reply, then the main scene (drop at merge).
			if (StoreScene.Enabled)
				managers.GetComponent<ApiManager>().RequestLogin(() => ApiManager.Instance.RequestI18nMaster(1, AppManager.Instance.OpenFirstScene, null), null);
			GameScene.PlayScript();
		}

		/// <summary>Makes the object a UI canvas (screen space) whose TouchParticles show a tap, as the scene sets them.</summary>
		public static void AddTouchParticles(GameObject canvas)
		{
			canvas.AddComponent<RectTransform>();
			var particles = canvas.AddComponent<TouchParticles>();
			particles.myCanvas = canvas.GetComponent<Canvas>() ?? canvas.AddComponent<Canvas>();
			particles.particlesAsset = Resources.Load<GameObject>("Prefabs/Effects/TouchParticles");
		}
	}
}
