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
			GameScene.Register(args);
			EngineHost.RegisterScene(GlobalSceneManager.LOGIN_SCENE, LoginScene.Build);
			EngineHost.RegisterScene(GlobalSceneManager.MAIN_SCENE, MainScene.Build);
			Commands.Describers.Add(MainScene.DescribeVideo);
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
			managers.AddComponent<LoginManager>();
			managers.AddComponent<AppManager>();
			var config = ScriptableObject.CreateInstance<StandaloneConfigAsset>();
			config.introMovie = "Movies/Intro";
			config.bgmMenu = "Sounds/MainMenu";
			config.packageName = "com.quavoto.moonlit";
			managers.AddComponent<GameManager>().individualConfig = config;
			UnityEngine.Object.DontDestroyOnLoad(managers);
		}
	}
}
