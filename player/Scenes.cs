// The host's part of the scenes: the objects a Unity scene would hold, built in code.
using System;
using GENIUS;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuavoTo.Player
{
	public static class Scenes
	{
		public static void Register(string[] args)
		{
			EngineHost.DebugBuild = Array.IndexOf(args, "--debug") >= 0;
			GameScene.Register(args);
			EngineHost.RegisterScene(GlobalSceneManager.LOGIN_SCENE, LoginScene.Build);
			EngineHost.RegisterScene(GlobalSceneManager.MAIN_SCENE, MainScene.Build);
			Commands.Describers.Add(MainScene.DescribeVideo);
			StoreScene.Register(args);
		}

		/// <summary>The first scene: the login scene; with a script, the managers and the game scene.</summary>
		public static void BuildFirst()
		{
			Managers();
			if (!GameScene.PlayScript())
				SceneManager.LoadScene(GlobalSceneManager.LOGIN_SCENE);
		}

		/// <summary>The managers, kept across scenes (made once); GameManager holds the PC build's config.</summary>
		public static void Managers()
		{
			if (GameObject.Find("Managers") != null)
				return;
			var managers = new GameObject("Managers");
			managers.AddComponent<FileIOManager>();
			managers.AddComponent<NetworkManager>();
			managers.AddComponent<ApiManager>();
			managers.AddComponent<MasterDataManager>();
			managers.AddComponent<UserDataManager>();
			managers.AddComponent<DownloadManager>();
			managers.AddComponent<DebugManager>();
			managers.AddComponent<DeeplinksManager>();
			managers.AddComponent<LoginManager>();
			managers.AddComponent<AppManager>();
			// The config asset the scenes' GameManager holds (LoginScreen reads it in either build).
			var config = ScriptableObject.CreateInstance<StandaloneConfigAsset>();
			config.introMovie = "Movies/Intro";
			config.bgmMenu = "Sounds/MainMenu";
			config.packageName = "com.quavoto.moonlit";
			managers.AddComponent<GameManager>().individualConfig = config;
			UnityEngine.Object.DontDestroyOnLoad(managers);
		}

		/// <summary>Makes the object a UI canvas (screen space) whose TouchParticles show a tap, as the scene sets them.</summary>
		public static void AddTouchParticles(GameObject canvas)
		{
			if (!(canvas.transform is RectTransform))
				canvas.AddComponent<RectTransform>();
			var particles = canvas.AddComponent<TouchParticles>();
			particles.myCanvas = canvas.GetComponent<Canvas>() ?? canvas.AddComponent<Canvas>();
			particles.particlesAsset = Resources.Load<GameObject>("Prefabs/Effects/TouchParticles");
		}
	}
}
