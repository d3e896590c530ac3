/*
 * Builds the player's scenes on a freshly reset EngineHost and drives the debug modal, deep link
 * parsing and touch particles the way a user would. Each click invokes a Button's onClick and then
 * runs one 1/60 s frame, so the work the click starts takes its first step before the assertions.
 * Tests that need the server start a GameServer in a using block, point NetworkManager at its Url
 * before building a scene, and poll with TestFiles.RunUntil until replies reach UserDataManager.
 */
using System.IO;
using QuavoTo.Player;
using QuavoTo.Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuavoTo.Tests
{
	/// <summary>The development build's debug tools, deep links and touch particles, as the player's scenes hold them.</summary>
	public class DebugTests
	{
		/// <summary>
		/// GameObject.Find takes a hierarchy path, so each modal's name and child are appended to
		/// this prefix.
		/// </summary>
		const string Modals = "GameUIManager/Root/Modals/";

		/// <summary>
		/// xUnit makes a new instance for each test, so every test starts from a reset engine with
		/// resources read from the source tree.
		/// </summary>
		public DebugTests()
		{
			EngineHost.Reset();
			EngineHost.ResourceRoot = TestFiles.SourceResources();
		}


		/// <summary>
		/// Goes through onClick rather than a pointer event, then runs one frame so coroutines and
		/// Update work begun by the handler start.
		/// </summary>
		static void Click(string path)
		{
			GameObject.Find(path).GetComponent<Button>().onClick.Invoke();
			EngineHost.RunFrame(1f / 60f);
		}

		/// <summary>
		/// Fills the shared input modal's field and presses OK, which hands the text to whichever
		/// callback opened the modal.
		/// </summary>
		static void Type(string text)
		{
			GameObject.Find(Modals + "ModalInput/Input").GetComponent<InputField>().text = text;
			Click(Modals + "ModalInput/BtnOK");
		}

		[Fact]
		public void DebugOptionRunsADevelopmentBuildWithTheLogHookFromTheStart()
		{
			// With no arguments the run is not a debug build; only the second registration, with
			// --debug, is used by BuildFirst.
			Scenes.Register(new string[0]);
			Assert.False(Debug.isDebugBuild);
			Scenes.Register(new[] { "--debug" });
			Scenes.BuildFirst();
			Assert.True(DebugManager.Instance.IsDebugBuild);
			Assert.Equal("Managers", DebugManager.Instance.name);
			Debug.LogWarning("hooked");
			// The hook is installed when the first scene is built, so a warning logged afterwards
			// is recorded with its text and LogType.
			Assert.Contains(DebugManager.logMessages, m => m.logStr == "hooked" && m.logType == LogType.Warning);
		}

		[Fact]
		public void DebugModalGrantsRubiesOnlyForAWholeNumberAboveZero()
		{
			using (var server = new GameServer().Start())
			{
				NetworkManager.ServerUrl = server.Url;
				// Set before GameScene.Build so the scene is built with its debug tools.
				EngineHost.DebugBuild = true;
				GameScene.Build();
				GameUIManager.ShowModal(ModalName.MODAL_DEBUG);
				Click(Modals + "ModalDebug/BtnInitAsset");
				// InitAsset fetches a fresh status; its ruby count is the baseline for the later
				// grant.
				TestFiles.RunUntil(() => UserDataManager.Instance.UserStatus != null);
				int rubies = UserDataManager.Instance.UserStatus.Ruby;

				GameUIManager.ShowModal(ModalName.MODAL_DEBUG);
				// Setting the toggle flows straight into DebugManager.ShowDebugInfo.
				GameObject.Find(Modals + "ModalDebug/TglShowDebugInfo").GetComponent<Toggle>().isOn = true;
				Assert.True(DebugManager.Instance.ShowDebugInfo);
				Click(Modals + "ModalDebug/BtnAddRubies");
				// Zero, a negative number and non-numeric text are each refused: the input modal
				// stays open for another try.
				foreach (var refused in new[] { "0", "-5", "abc" })
				{
					Type(refused);
					Assert.NotNull(GameObject.Find(Modals + "ModalInput"));
				}
				Type("50");
				// Waits for the balance to change, then expects exactly the baseline plus 50, with
				// no loading modal left over.
				TestFiles.RunUntil(() => UserDataManager.Instance.UserStatus.Ruby != rubies);
				Assert.Equal(rubies + 50, UserDataManager.Instance.UserStatus.Ruby);
				Assert.Null(GameObject.Find(Modals + "ModalLoading"));
			}
		}

		[Fact]
		public void DebugModalDeletesTheCacheBehindTheLoadingModal()
		{
			Directory.CreateDirectory(FileIOManager.TemporaryCachePath);
			// A file in the cache makes the directory's removal observable.
			File.WriteAllText(Path.Combine(FileIOManager.TemporaryCachePath, "asset"), "x");
			GameScene.Build();
			GameUIManager.ShowModal(ModalName.MODAL_DEBUG);
			Click(Modals + "ModalDebug/BtnDeleteCache");
			// The directory is gone right after the click while the loading modal is still up;
			// forty frames later it has closed.
			Assert.False(Directory.Exists(FileIOManager.TemporaryCachePath));
			Assert.NotNull(GameObject.Find(Modals + "ModalLoading"));
			EngineHost.RunFrames(40);
			Assert.Null(GameObject.Find(Modals + "ModalLoading"));
		}

		[Fact]
		public void DebugModalResetsTheFlagsThenLoadsTheLoginSceneAgain()
		{
			using (var server = new GameServer().Start())
			{
				NetworkManager.ServerUrl = server.Url;
				// The flag reset ends by loading the login scene, so that scene name is registered
				// with a builder before anything runs.
				EngineHost.RegisterScene(GlobalSceneManager.LOGIN_SCENE, GameScene.Build);
				Scenes.Managers();
				GameScene.Build();
				// Setting language 2 first gives the reset something to undo.
				ApiManager.Instance.RequestLanguageSelect(2, null, null);
				TestFiles.RunUntil(() => UserDataManager.Instance.UserStatus != null);
				Assert.Equal(2, UserDataManager.Instance.UserStatus.LanguageId);

				GameUIManager.ShowModal(ModalName.MODAL_DEBUG);
				Click(Modals + "ModalDebug/BtnInitFlag");
				TestFiles.RunUntil(() => EngineHost.CurrentScene == GlobalSceneManager.LOGIN_SCENE);
				ApiManager.Instance.RequestUserStatus(null, null);
				// A fresh status request after the scene change shows the language back at 0.
				TestFiles.RunUntil(() => UserDataManager.Instance.UserStatus.LanguageId == 0);
			}
		}

		[Fact]
		public void DeepLinkHandsItsHostAndUnescapedQueryToTheApp()
		{
			Scenes.Managers();
			// Taken before parsing; each parsed link adds its command to this same collection.
			var commands = AppManager.Instance.m_commands;
			// The host becomes the key and the query values are unescaped, so %20 turns into a
			// space and a key with no '=' maps to null.
			DeeplinksManager.Instance.ParseLink("quavoto://drama?id=3&title=Moon%20lit&autoplay");
			// With three slashes the host is empty, so no command is added and Single sees only
			// the first link.
			DeeplinksManager.Instance.ParseLink("quavoto:///drama?id=4");
			var command = Assert.Single(commands);
			Assert.Equal("drama", command.Key);
			Assert.Equal("3", command.Value["id"]);
			Assert.Equal("Moon lit", command.Value["title"]);
			Assert.Null(command.Value["autoplay"]);
		}

		[Fact]
		public void TapOrTouchMakesAParticleThereForItsLifetime()
		{
			GameScene.Build();
			// Pressing at (300, 400) places the particle at that point with z 0.
			EngineHost.SetMousePosition(300, 400);
			EngineHost.SetMouseButton(0, true);
			EngineHost.RunFrame(0.25f);
			var particle = GameObject.Find("TouchParticles");
			Assert.Equal(new Vector3(300, 400, 0), particle.transform.position);
			EngineHost.SetMouseButton(0, false);
			EngineHost.RunFrames(3, 0.25f);
			// Unity's bool conversion of an Object turns false once it is destroyed, so these two
			// checks follow the particle's life.
			Assert.True(particle);
			EngineHost.RunFrame(0.25f);	// its lifetime (1 s) is over
			Assert.False(particle);

			// A touch at (50, 60) makes a particle just as a mouse press does.
			EngineHost.SetTouch(50, 60, true);
			EngineHost.RunFrame(0.25f);
			Assert.Equal(new Vector3(50, 60, 0), GameObject.Find("TouchParticles").transform.position);
		}
	}
}
