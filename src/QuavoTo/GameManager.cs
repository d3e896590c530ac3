using System.IO;
using System.Xml.Serialization;
using QuavoTo.V1;
using UnityEngine;

namespace QuavoTo
{
	/// <summary>
	/// Starts and stops a story in the game scene: the command engine with its V1 thread, the loaded save data the
	/// script's variables and history go to, the player's name, and the auto modes (fast forward and auto play).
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

		/// <summary>Whether the package's downloaded data (its folder beside the drama assets) is on this device.</summary>
		public static bool ExistAssets(string packageName)
		{
			string path = FileUtil.CombinePath(Application.persistentDataPath, "dramas", packageName);
			return Directory.Exists(path) && Directory.EnumerateFileSystemEntries(path).GetEnumerator().MoveNext();
		}

		public static void DeleteAssets(string packageName)
		{
			FileUtil.Delete(FileUtil.CombinePath(Application.persistentDataPath, "dramas", packageName));
		}

		/// <summary>Where the story save of that drama, episode and slot is kept on this device: "chapter command".</summary>
		internal static string ToSaveDataPath(int dramaId, int episodeId, int slot)
		{
			return FileUtil.CombinePath(Application.persistentDataPath, "saves", dramaId + "_" + episodeId + "_" + slot);
		}

		public bool ExistsSaveData(int dramaId, int episodeId, int slot)
		{
			return File.Exists(ToSaveDataPath(dramaId, episodeId, slot));
		}

		/// <summary>The story save, or null when there is none or it can't be read.</summary>
		public UserSaveData LoadSaveData(int dramaId, int episodeId, int slot)
		{
			byte[] bytes = FileIOManager.Instance.FileReadAllBytes(ToSaveDataPath(dramaId, episodeId, slot));
			string[] parts = bytes == null ? new string[0] : System.Text.Encoding.UTF8.GetString(bytes).Split(' ');
			int chapter, command;
			if (parts.Length != 2 || !int.TryParse(parts[0], out chapter) || !int.TryParse(parts[1], out command))
				return null;
			return new UserSaveData { DramaId = dramaId, EpisodeId = episodeId, SaveSlot = slot, ChapterId = chapter, CommandId = command };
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
			if (canvasURL != null && !CanvasManager.Load(canvasURL))
			{
				Debug.LogError("StartWithScript: unable to load canvas " + canvasURL);
				return;
			}
			Begin(new QuavoToManifest { Episodes = new System.Collections.Generic.List<EpisodeManifest>() }, script, commandId);
		}

		/// <summary>
		/// Plays a chapter of a drama described by a manifest: its script and canvas are assets named in the
		/// manifest, read through the current resource provider.
		/// </summary>
		public void StartWithManifest(string manifestXml, int episode, int chapter, int commandId, int version)
		{
			Stop();
			QuavoToManifest manifest;
			using (var reader = new StringReader(manifestXml))
				manifest = (QuavoToManifest)new XmlSerializer(typeof(QuavoToManifest)).Deserialize(reader);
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

		/// <summary>The script reached its end.</summary>
		public void EndChapter()
		{
			AutoStop();
			IsInGame = false;
			Debug.Log("End of chapter");
			if (ModalReview.IsOpenPopup())
				GameUIManager.ShowModal(ModalName.MODAL_REVIEW);
		}

		/// <summary>Leaves the story (home button).</summary>
		public void EndGame()
		{
			Stop();
			SceneStateManager.ResetState();
			SceneStateManager.ApplyState(null);
			AudioManager.StopAll(0.5f);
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
