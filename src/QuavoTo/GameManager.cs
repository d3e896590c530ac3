using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Serialization;
using GENIUS;
using MsgPack;
using QuavoTo.V1;
using UnityEngine;

namespace QuavoTo
{
	/// <summary>
	/// Starts and stops a story in the game scene: the command engine with its V1 thread, the loaded save data the
	/// script's variables and history go to, the player's name, and the auto modes (fast forward and auto play). A drama
	/// the server serves (RequestGameStart) is saved as it plays, locally and on the server, goes on chapter by chapter,
	/// and returns to the main scene at its episode's end or on EndGame.
	/// </summary>
	public class GameManager : SingletonMonoBehaviour<GameManager>
	{
		/// <summary>Stands for the player's name in texts and speaker names.</summary>
		public const string PlayerNameTag = "{PlayerName}";

		/// <summary>Seconds a shown line stays before auto play goes on.</summary>
		const float AutoNormalWait = 2.0f;

		enum AutoMode { NONE, FAST, NORMAL }

		AutoMode m_auto = AutoMode.NONE;
		float m_waitingSince;
		/// <summary>Whether the drama playing is one RequestGameStart serves; false for the editor's and a script's starts.</summary>
		bool m_served;
		/// <summary>The manifest of the last StartWithManifest, whose chapters StartChapter starts.</summary>
		string m_manifestXml;
		/// <summary>The nickname last sent with the drama's save.</summary>
		string m_sentNickName;

		/// <summary>The PC standalone build's settings, as the scene sets them.</summary>
		public StandaloneConfigAsset individualConfig;

		public string PlayerName { get; set; }
		public CommandEngine Engine { get; private set; }
		public UserSaveData LoadedSaveData { get; set; }
		public bool IsInGame { get; private set; }
		/// <summary>The drama being played (its package names the folder of override assets).</summary>
		public DramaMasterData LoadedDramaData { get; private set; }

		/// <summary>Where a downloaded drama asset is kept, by its hash.</summary>
		public static string ToDramaAssetPath(string hash)
		{
			return FileUtil.CombinePath(Application.persistentDataPath, "dramas", hash);
		}

		/// <summary>Whether the package's drama has been downloaded: its manifest is kept under the package's name.</summary>
		public static bool ExistAssets(string packageName)
		{
			return File.Exists(ToDramaAssetPath(packageName));
		}

		/// <summary>Deletes the package's downloaded manifest and every asset it names.</summary>
		public static void DeleteAssets(string packageName)
		{
			if (!ExistAssets(packageName))
				return;
			using (var reader = new StreamReader(ToDramaAssetPath(packageName)))
			{
				var manifest = (QuavoToManifest)new XmlSerializer(typeof(QuavoToManifest)).Deserialize(reader);
				foreach (AssetManifest asset in manifest.Episodes.SelectMany(e => e.Chapters).SelectMany(c => c.Assets))
					FileUtil.Delete(ToDramaAssetPath(asset.Hash));
			}
			FileUtil.Delete(ToDramaAssetPath(packageName));
		}

		public static string ReplacePlayerName(string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;
			return text.Replace(PlayerNameTag, Instance.PlayerName ?? string.Empty);
		}

		void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}

		/// <summary>
		/// Plays a script in the game scene from commandId (earlier commands only rebuild the state). A canvasURL
		/// is loaded first; null keeps the canvas already loaded.
		/// </summary>
		public void StartWithScript(string script, string canvasURL, int commandId, int version)
		{
			Stop();
			m_served = false;
			if (canvasURL != null && !CanvasManager.Load(canvasURL))
			{
				Debug.LogError("StartWithScript: unable to load canvas " + canvasURL);
				return;
			}
			Begin(new QuavoToManifest { Episodes = new List<EpisodeManifest>() }, script, commandId);
		}

		/// <summary>
		/// Plays a chapter of a drama described by a manifest: its script and canvas are assets named in the
		/// manifest, read through the current resource provider.
		/// </summary>
		public void StartWithManifest(string manifestXml, int episode, int chapter, int commandId, int version)
		{
			Stop();
			m_served = false;
			QuavoToManifest manifest;
			using (var reader = new StringReader(manifestXml))
				manifest = (QuavoToManifest)new XmlSerializer(typeof(QuavoToManifest)).Deserialize(reader);
			m_manifestXml = manifestXml;
			var ep = manifest.Episodes.Find(e => e.EpisodeId == episode);
			var ch = ep == null ? null : ep.Chapters.Find(c => c.ChapterId == chapter);
			if (ch == null)
			{
				Debug.LogError("StartWithManifest: no chapter " + episode + "/" + chapter);
				return;
			}
			// The drama and the chapter are known before anything loads or runs (resource overrides and metrics read them).
			LoadedDramaData = new DramaMasterData { PackageName = manifest.PackageName };
			if (LoadedSaveData == null)
				LoadedSaveData = new UserSaveData();
			LoadedSaveData.EpisodeId = episode;
			LoadedSaveData.ChapterId = chapter;
			// The canvas and the script are assets of the manifest: the engine holds it while they load, so a provider
			// that maps asset names to files (GameResProvider) finds them.
			Engine = transform.AddChildGameObjectComponent<CommandEngine>("engine");
			Engine.Manifest = manifest;
			bool canvasLoaded = CanvasManager.Load(ch.Canvas);
			string script = ResourcesProvider.LoadText(ch.Path);
			if (!canvasLoaded)
			{
				DestroyImmediate(Engine.gameObject);
				Engine = null;
				Debug.LogError("StartWithManifest: unable to load canvas " + ch.Canvas);
				return;
			}
			Begin(manifest, script, commandId);
		}

		void Begin(QuavoToManifest manifest, string script, int commandId)
		{
			SceneStateManager.Init();
			if (LoadedSaveData == null)
				LoadedSaveData = new UserSaveData();
			// StartWithManifest has made the engine already, to load the chapter's assets through it.
			if (Engine == null)
			{
				Engine = transform.AddChildGameObjectComponent<CommandEngine>("engine");
				Engine.Manifest = manifest;
			}
			var thread = Engine.transform.AddChildGameObjectComponent<CommandThreadV1>("thread");
			Engine.Thread = thread;
			thread.Init(Engine, script, commandId);
			if (thread.Commands.Count == 0)
			{
				Debug.LogError("StartWithScript: unable to parse script");
				Stop();
				return;
			}
			IsInGame = true;
			thread.Load(commandId);
		}

		/// <summary>Ends the running story and takes its engine away.</summary>
		public void Stop()
		{
			AutoStop();
			if (Engine != null)
			{
				Engine.Thread.Terminate();
				Destroy(Engine.gameObject);
				Engine = null;
			}
			IsInGame = false;
		}

		/// <summary>The script reached its end; a served drama goes on as its manifest says.</summary>
		public void EndChapter()
		{
			AutoStop();
			IsInGame = false;
			Debug.Log("End of chapter");
			if (ModalReview.IsOpenPopup())
				GameUIManager.ShowModal(ModalName.MODAL_REVIEW);
			if (m_served)
				StartCoroutine(NextChapter());
		}

		/// <summary>Leaves the story (home button); a served drama returns to the main scene.</summary>
		public void EndGame()
		{
			bool served = m_served;
			m_served = false;
			Stop();
			SceneStateManager.ResetState();
			SceneStateManager.ApplyState(null);
			AudioManager.StopAll(0.5f);
			if (served)
				AppManager.Instance.OpenFirstScene();
		}

		/// <summary>
		/// Plays an episode of a drama the server serves: its manifests (020007) and resources (020002) are fetched, the
		/// newest manifest and the episode's assets downloaded to the drama asset paths, then the game scene plays from
		/// the slot's saved line (the first line without a save).
		/// </summary>
		public void RequestGameStart(int dramaId, int episodeId, int saveSlot)
		{
			DramaResourceResponse resources = null;
			var request = new ApiRequest().Add("020007").Add("020002", new MessagePackObjectDictionary { { "drama_id", dramaId } });
			ApiManager.Instance.Request(request,
				obj =>
				{
					ArchivedManifestResponse.Unpack(obj);
					resources = DramaResourceResponse.Unpack(obj);
				},
				() => StartCoroutine(DownloadAndStart(dramaId, episodeId, saveSlot, resources.resources ?? new List<DramaResourceMasterData>())),
				() => Debug.LogError("RequestGameStart: the drama " + dramaId + " could not be fetched"));
		}

		IEnumerator DownloadAndStart(int dramaId, int episodeId, int saveSlot, List<DramaResourceMasterData> resources)
		{
			DramaMasterData drama = MasterDataManager.Instance.GetDramaMasterData(dramaId);
			ManifestData newest = drama.ManifestList.OrderByDescending(m => m.serial).FirstOrDefault();
			if (newest == null)
			{
				Debug.LogError("RequestGameStart: the drama " + dramaId + " has no manifest");
				yield break;
			}
			// Downloads stay as the server's key leaves them (hidden with one, plain without).
			var param = new Dictionary<string, object>();
			if (!string.IsNullOrEmpty(newest.encryption_key))
				param["encryption_key"] = newest.encryption_key;
			int pending = 1;
			bool failed = false;
			// The newest manifest is kept under the package's name, which ExistAssets and DeleteAssets read.
			string manifestPath = ToDramaAssetPath(drama.PackageName);
			DownloadManager.Instance.DownloadAsset(newest.url, manifestPath, param, () => pending--, () => { pending--; failed = true; });
			while (pending > 0)
				yield return null;
			string manifestXml = failed ? null : System.Text.Encoding.UTF8.GetString(FileIOManager.Instance.FileReadAllBytes(manifestPath));
			QuavoToManifest manifest = null;
			try
			{
				using (var reader = new StringReader(manifestXml))
					manifest = (QuavoToManifest)new XmlSerializer(typeof(QuavoToManifest)).Deserialize(reader);
			}
			catch (System.Exception e)
			{
				Debug.LogError("RequestGameStart: the manifest is unreadable: " + e.Message);
				yield break;
			}
			EpisodeManifest episode = manifest.Episodes.Find(e => e.EpisodeId == episodeId);
			if (episode == null || episode.Chapters.Count == 0)
			{
				Debug.LogError("RequestGameStart: the manifest has no episode " + episodeId);
				yield break;
			}
			foreach (AssetManifest asset in episode.Chapters.SelectMany(c => c.Assets).GroupBy(a => a.Hash).Select(g => g.First()))
			{
				string path = ToDramaAssetPath(asset.Hash);
				DramaResourceMasterData resource = resources.Find(r => r.Hash == asset.Hash);
				if (FileIOManager.Instance.Exists(path))
					continue;
				if (resource == null)
				{
					Debug.LogError("RequestGameStart: the server has no resource for " + asset.Path);
					yield break;
				}
				pending++;
				DownloadManager.Instance.DownloadAsset(resource.Url, path, new Dictionary<string, object>(param), () => pending--, () => { pending--; failed = true; });
			}
			while (pending > 0)
				yield return null;
			if (failed)
			{
				Debug.LogError("RequestGameStart: the drama's files could not be downloaded");
				yield break;
			}
			ResourcesProvider.provider = new GameResProvider();
			UserSaveData save = LoadSaveData(dramaId, episodeId, saveSlot)
				?? new UserSaveData { DramaId = dramaId, EpisodeId = episodeId, SaveSlot = saveSlot, ChapterId = episode.Chapters[0].ChapterId, CommandId = 1 };
			UserStatus status = UserDataManager.Instance.UserStatus;
			if (status != null && !string.IsNullOrEmpty(status.NickName))
				PlayerName = status.NickName;
			m_sentNickName = null;
			GlobalSceneManager.LoadGameScene(() => StartCoroutine(PlayServed(manifestXml, save)));
		}

		/// <summary>A frame after the game scene is built (its parts have started), the saved chapter from the saved line.</summary>
		IEnumerator PlayServed(string manifestXml, UserSaveData save)
		{
			yield return null;
			// The menu's music ends as the story begins.
			AudioManager.StopAll(0.5f);
			LoadedSaveData = save;
			StartWithManifest(manifestXml, save.EpisodeId, save.ChapterId, save.CommandId, 1);
			if (Engine != null)
				m_served = true;
		}

		/// <summary>After a served chapter: the episode's next one, or at the episode's end its reward (050017), the save dropped, and the main scene.</summary>
		IEnumerator NextChapter()
		{
			yield return null;
			if (!m_served || Engine == null)
				yield break;
			UserSaveData save = LoadedSaveData;
			List<ChapterManifest> chapters = Engine.Manifest.Episodes.Find(e => e.EpisodeId == save.EpisodeId).Chapters;
			int next = chapters.FindIndex(c => c.ChapterId == save.ChapterId) + 1;
			if (next < chapters.Count)
			{
				StartChapter(chapters[next].ChapterId);
				yield break;
			}
			var request = new ApiRequest().Add("050017", new MessagePackObjectDictionary {
				{ "drama_id", save.DramaId }, { "episode_id", save.EpisodeId }, { "save_slot", save.SaveSlot } });
			ApiManager.Instance.Request(request, UserStoryEndResponse.Unpack, null, () => Debug.LogWarning("The episode's end was not sent"));
			DeleteSaveData(save.DramaId, save.EpisodeId, save.SaveSlot);
			EndGame();
		}

		/// <summary>Starts a chapter of the playing episode at its first line; a served drama saves it and goes on after it.</summary>
		public void StartChapter(int chapterId)
		{
			bool served = m_served;
			if (served)
			{
				LoadedSaveData.ChapterId = chapterId;
				LoadedSaveData.CommandId = 1;
				Save();
			}
			StartWithManifest(m_manifestXml, LoadedSaveData.EpisodeId, chapterId, 1, 1);
			if (Engine != null)
				m_served = served;
		}

		/// <summary>Keeps the served drama's save: in a local file and on the server (050004, with 050015 for a new nickname).</summary>
		void Save()
		{
			UserSaveData save = LoadedSaveData;
			save.IsDirty = true;
			string path = SavePath(save.DramaId, save.EpisodeId, save.SaveSlot);
			FileIOManager.Instance.Write(path, JsonSerializer.SerializeToUtf8Bytes(save, SaveFormat));
			UserStatus status = UserDataManager.Instance.UserStatus;
			if (status != null && !string.IsNullOrEmpty(PlayerName) && status.NickName != PlayerName)
				UserDataManager.Instance.SetCharacterName(PlayerName);
			var drama = new UserDramaSaveData { DramaId = save.DramaId, NickName = PlayerName, IsDirty = !string.IsNullOrEmpty(PlayerName) && PlayerName != m_sentNickName };
			m_sentNickName = PlayerName;
			ApiManager.Instance.Request(new UserStorySaveRequest { SaveData = save, DramaSaveData = drama },
				UserStorySaveResponse.Unpack, null, () => Debug.LogWarning("The story save was not sent"));
			save.IsDirty = false;
		}

		static readonly JsonSerializerOptions SaveFormat = new JsonSerializerOptions { IncludeFields = true };

		internal static string SavePath(int dramaId, int episodeId, int saveSlot)
		{
			return FileUtil.CombinePath(Application.persistentDataPath, "saves", dramaId.ToString(), episodeId.ToString(), saveSlot + ".json");
		}

		public bool ExistsSaveData(int dramaId, int episodeId, int saveSlot)
		{
			return FileIOManager.Instance.Exists(SavePath(dramaId, episodeId, saveSlot));
		}

		/// <summary>The slot's local save, or null when there is none or it is unreadable.</summary>
		public UserSaveData LoadSaveData(int dramaId, int episodeId, int saveSlot)
		{
			if (!ExistsSaveData(dramaId, episodeId, saveSlot))
				return null;
			byte[] data = FileIOManager.Instance.FileReadAllBytes(SavePath(dramaId, episodeId, saveSlot));
			try
			{
				return data == null ? null : JsonSerializer.Deserialize<UserSaveData>(data, SaveFormat);
			}
			catch (JsonException e)
			{
				Debug.LogWarning("Save not read: " + e.Message);
				return null;
			}
		}

		public static void DeleteSaveData(int dramaId, int episodeId, int saveSlot)
		{
			FileUtil.Delete(SavePath(dramaId, episodeId, saveSlot));
		}

		/// <summary>Deletes every local story save.</summary>
		public static void DeleteAllSaveData()
		{
			FileUtil.Delete(FileUtil.CombinePath(Application.persistentDataPath, "saves"));
		}

		/// <summary>Goes on from the given command (a choice made, a branch taken).</summary>
		public void JumpCommand(int commandId)
		{
			if (Engine != null)
				Engine.Thread.Jump(commandId);
		}

		/// <summary>Holds the story until the next input (Next resumes it).</summary>
		public void Pause()
		{
			if (Engine != null)
				Engine.Thread.Pause();
		}

		/// <summary>Fast forward: every line goes on at once until stopped (a choice stops it).</summary>
		public void Auto()
		{
			m_auto = AutoMode.FAST;
			GameUIManager.Instance.OnDramaAccelerate.Invoke();
		}

		/// <summary>Auto play: every line goes on after a while.</summary>
		public void AutoNormal()
		{
			m_auto = AutoMode.NORMAL;
		}

		public void AutoStop()
		{
			if (m_auto == AutoMode.NONE)
				return;
			m_auto = AutoMode.NONE;
			if (GameUIManager.IsInstantiated())
				GameUIManager.Instance.OnDramaAccelerateStops.Invoke();
		}

		void Update()
		{
			if (Engine == null)
				return;
			CommandThread thread = Engine.Thread;
			if (thread.IsReadyToPlay)
				thread.Run();
			// A served drama is saved at each line it stops on.
			if (m_served && thread.STATUS == CommandThread.COMMAND_STATUS.WAITING && thread.CommandId != LoadedSaveData.CommandId)
			{
				LoadedSaveData.CommandId = thread.CommandId;
				Save();
			}
			// A click or the Enter key goes on (finishes the typing, or leaves a wait, or resumes a pause).
			if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Return))
				thread.Next();
			if (thread.STATUS != CommandThread.COMMAND_STATUS.WAITING || thread.IsPaused)
			{
				m_waitingSince = Time.time;
				return;
			}
			if (m_auto == AutoMode.FAST || (m_auto == AutoMode.NORMAL && Time.time - m_waitingSince >= AutoNormalWait))
			{
				thread.Next();
				m_waitingSince = Time.time;
			}
		}
	}
}
