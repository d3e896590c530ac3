// The host's part of the scenes: the objects a Unity scene would hold, built in code.
using System;
using UnityEngine;

namespace QuavoTo.Player
{
	public static class Scenes
	{
		public static void Register(string[] args)
		{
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
			UnityEngine.Object.DontDestroyOnLoad(managers);
			// Until the login scene joins: the login's reply, then the main scene (drop at merge).
			if (StoreScene.Enabled)
				managers.GetComponent<ApiManager>().RequestLogin(() => ApiManager.Instance.RequestI18nMaster(1, AppManager.Instance.OpenFirstScene, null), null);
			GameScene.PlayScript();
		}
	}
}
