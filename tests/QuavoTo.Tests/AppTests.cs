using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MsgPack;
using QuavoTo.Player;
using QuavoTo.Server;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace QuavoTo.Tests
{
	/// <summary>The app as the player starts it: login scene, language page, the served drama, the PC main menu.</summary>
	public class AppTests : IDisposable
	{
		/// <summary>
		/// Path prefixes end in '/' so child names can be appended; the first test trims Page to
		/// reach the list object itself.
		/// </summary>
		const string Page = "Canvas/LoginScreen/Windows/LoginLanguagePage/List/";
		const string Menu = "Canvas/IndividualScreen/IndividualMainMenu/Landscape/";
		const string Input = "GameUIManager/Root/Modals/ModalInput/";
		/// <summary>
		/// DataRoot is a shared static, so the value from before the test is kept for Dispose to
		/// put back.
		/// </summary>
		readonly string m_oldDataRoot = EngineHost.DataRoot;
		readonly GameServer m_server;

		public AppTests()
		{
			EngineHost.Reset();
			// A new Guid folder per test means no save or user data from an earlier test is found.
			EngineHost.DataRoot = Path.Combine(Path.GetTempPath(), "QuavoToAppTests", Guid.NewGuid().ToString("N"));
			EngineHost.ResourceRoot = TestFiles.SourceResources();
			m_server = new GameServer().Start();
			// The server's URL is set before any scene loads, so every request the game makes goes
			// to this test's server.
			NetworkManager.ServerUrl = m_server.Url;
			// These names are the ones the tests later pass to SceneManager.LoadScene.
			EngineHost.RegisterScene(GlobalSceneManager.LOGIN_SCENE, LoginScene.Build);
			EngineHost.RegisterScene(GlobalSceneManager.MAIN_SCENE, MainScene.Build);
			EngineHost.RegisterScene(GlobalSceneManager.GAME_SCENE, GameScene.Build);
			Scenes.Managers();
		}

		public void Dispose()
		{
			// Queued downloads are left to finish while the server still runs, before it is
			// disposed below.
			TestFiles.RunUntil(() => DownloadManager.Instance.DownloadQueue.Count == 0);
			EngineHost.RunFrames(2);
			m_server.Dispose();
			// The provider is static, so it is cleared here to keep it from carrying over into the
			// next test.
			ResourcesProvider.provider = null;
			FileUtil.Delete(EngineHost.DataRoot);
			EngineHost.DataRoot = m_oldDataRoot;
		}

		static GameObject Find(string path) => GameObject.Find(path);

		/// <summary>
		/// A Toggle is flipped through isOn, which raises its onValueChanged. Any other path must
		/// carry a Button, whose onClick is invoked directly.
		/// </summary>
		static void Click(string path)
		{
			var go = Find(path);
			Assert.True(go != null, "no " + path);
			if (go.GetComponent<Toggle>() is Toggle toggle) toggle.isOn = !toggle.isOn;
			else go.GetComponent<Button>().onClick.Invoke();
			// A single 1/60 s frame runs, so work the handlers queue for the next frame is done
			// before the caller asserts.
			EngineHost.RunFrame(1f / 60f);
		}

		static void Key(KeyCode key)
		{
			// The key goes down and up before any frame runs; the two frames then let the game
			// react to the press.
			EngineHost.SetKey(key, true);
			EngineHost.SetKey(key, false);
			EngineHost.RunFrames(2);
		}

		/// <summary>
		/// This is null while the text UI does not exist, so RunUntil conditions comparing it to a
		/// line stay false instead of throwing.
		/// </summary>
		static string Line => Find("GameUIManager/Root/GameTextUI/textbg/Context")?.GetComponent<Text>().text;

		/// <summary>
		/// Turns a callback-style request into a blocking one. The flag stays null until either
		/// callback fires, frames run until then, and the assert fails if the error callback was
		/// the one called.
		/// </summary>
		static void Call(Action<Action, Action> request)
		{
			bool? result = null;
			request(() => result = true, () => result = false);
			TestFiles.RunUntil(() => result.HasValue);
			Assert.True(result.Value);
		}

		/// <summary>A user who has a language and has read the prologue: the login goes on to the main menu.</summary>
		void StartAtMenu(string waitFor = Menu + "MainMenu/BtnPlay")
		{
			// Both requests go through the live server before the login scene loads, so the login
			// finds a user with language 1 and with drama 1, episode 101, slot 1 ended.
			Call((ok, err) => ApiManager.Instance.RequestLanguageSelect(1, ok, err));
			var end = new ApiRequest().Add("050017", new MessagePackObjectDictionary { { "drama_id", 1 }, { "episode_id", 101 }, { "save_slot", 1 } });
			Call((ok, err) => ApiManager.Instance.Request(end, UserStoryEndResponse.Unpack, ok, err));
			SceneManager.LoadScene(GlobalSceneManager.LOGIN_SCENE);
			AtMenu(waitFor);
		}

		static void AtMenu(string waitFor = Menu + "MainMenu/BtnPlay")
		{
			// The path given decides what counts as arrival; one test waits for UICamera because
			// the intro comes before the menu.
			TestFiles.RunUntil(() => Find(waitFor) != null);
			// The menu takes input once it has faded in.
			EngineHost.RunFrames(30);
		}

		[Fact]
		public void NewUserPicksALanguageAndPlaysTheRecommendedPrologueOnToTheMenu()
		{
			SceneManager.LoadScene(GlobalSceneManager.LOGIN_SCENE);
			// The list is filled from server data, so the wait is for its second entry.
			TestFiles.RunUntil(() => Find(Page + "Language2") != null);
			// The texts come in child order: English first, so Language2 is the second language.
			Assert.Equal(new[] { "English", "日本語" }, Find(Page.TrimEnd('/')).GetComponentsInChildren<Text>().Select(t => t.text));
			Click(Page + "Language2");
			// The loading modal is already up one frame after the click.
			Assert.NotNull(Find("Canvas/LoginScreen/Modals/ModalLoading"));
			// The recommended drama's prologue, its player named first.
			TestFiles.RunUntil(() => Find(Input + "Input") != null);
			Assert.Null(Find("Canvas/LoginScreen/Modals/ModalLoading"));
			// After the second entry is picked, the SETTING_LANGUAGE text comes back in that
			// language and the user's language id is 2.
			Assert.Equal(("言語", 2), (MasterDataManager.Instance.I18N("SETTING_LANGUAGE"), UserDataManager.Instance.UserStatus.LanguageId));
			// Setting text through the property raises onValueChanged, as typing would.
			Find(Input + "Input").GetComponent<InputField>().text = "Mia";
			Click(Input + "BtnOK");
			TestFiles.RunUntil(() => Line == "The library door is locked.");
			var lines = new System.Collections.Generic.HashSet<string>();
			// Each pass records the line shown, advances it with Return and stops once the main
			// scene is current. The set takes repeats, and null while no line is shown.
			TestFiles.RunUntil(() => { lines.Add(Line); Key(KeyCode.Return); return EngineHost.CurrentScene == GlobalSceneManager.MAIN_SCENE; });
			Assert.Contains("You found it, Mia!", lines);
			// The episode's end: its reward read, its save dropped.
			TestFiles.RunUntil(() => UserDataManager.Instance.EpisodeBonus.ContainsKey("point"));
			Assert.False(GameManager.Instance.ExistsSaveData(1, 101, 1));

			// A second start: the user is known and has read the prologue, so the login goes straight to the menu.
			UnityEngine.Object.DestroyImmediate(Find("Managers"));
			SceneManager.LoadScene(GlobalSceneManager.LOGIN_SCENE);
			TestFiles.RunUntil(() => EngineHost.CurrentScene == GlobalSceneManager.MAIN_SCENE);
			// The chosen language is kept across the second start.
			Assert.Equal("言語", MasterDataManager.Instance.I18N("SETTING_LANGUAGE"));
		}

		[Fact]
		public void MainMenuPlaysTheIntroThenTheMenuWithItsMusicAndSettings()
		{
			// introPlayed is a private static and stays set between tests run in one process. It
			// is cleared by reflection so the intro plays here.
			typeof(IndividualScreen).GetField("introPlayed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			StartAtMenu("UICamera");
			// The intro is a VideoPlayer on UICamera, and the menu is absent while it plays.
			TestFiles.RunUntil(() => Find("UICamera")?.GetComponent<VideoPlayer>()?.isPlaying == true);
			Assert.Null(Find(Menu + "MainMenu"));
			// Space cuts the intro short; the menu follows.
			Key(KeyCode.Space);
			TestFiles.RunUntil(() => Find(Menu + "MainMenu") != null);
			EngineHost.RunFrames(30);
			var bgm = Find("AudioManager/BGM/MainMenuBGM").GetComponent<AudioSource>();
			// The menu music is playing and set to loop.
			Assert.True(bgm.isPlaying && bgm.loop);
			Click(Menu + "MainMenu/BtnGoTitle");
			TestFiles.RunUntil(() => Find(Menu + "Title") != null && Find(Menu + "MainMenu") == null);
			EngineHost.RunFrames(30);
			// A second key while the title fades out changes nothing.
			Key(KeyCode.A);
			Key(KeyCode.A);
			TestFiles.RunUntil(() => Find(Menu + "MainMenu") != null && Find(Menu + "Title") == null);
			EngineHost.RunFrames(30);

			// A second screen button clicked while the first one's screen fades is ignored.
			Click(Menu + "MainMenu/BtnGoSettings");
			Click(Menu + "MainMenu/BtnGoTitle");
			TestFiles.RunUntil(() => Find(Menu + "Settings") != null);
			EngineHost.RunFrames(30);
			// Neither the title asked for by the second click nor the shop header has appeared.
			Assert.Null(Find(Menu + "Title") ?? Find("Canvas/IndividualScreen/ShopHeader"));
			Click(Menu + "Settings/TglBgm");
			// Turning the BGM toggle off sets the music volume to 0 within the click's frame.
			Assert.Equal(0f, bgm.volume);
			Click(Menu + "Settings/TextSizeSetting/BtnTextBig");
			// The tuple checks the static big-font flag and the preview text's size together.
			Assert.Equal((true, GameTextUI.bigFontSize), (GameTextUI.useBigFont, Find(Menu + "Settings/TextSizeSetting/context").GetComponent<Text>().fontSize));
			Click(Menu + "Settings/TextSizeSetting/BtnTextNormal");
			// The stub Dropdown raises no event, so the choice only takes effect when
			// BtnSetResolution reads index 2, which gives 1280x720.
			Find(Menu + "Settings/CMBScreenResolutions").GetComponent<Dropdown>().value = 2;
			Click(Menu + "Settings/BtnSetResolution");
			Assert.Equal((1280, 720), (Screen.width, Screen.height));
		}

		[Fact]
		public void PlayContinueAndNewGameGoThroughTheServedDramaAndItsSave()
		{
			StartAtMenu();
			// The name is set locally so the story's line that names the player can be matched.
			UserDataManager.Instance.SetCharacterName("Mia");
			// With no save, New game starts the episode at its first line.
			Click(Menu + "MainMenu/BtnNewGame");
			Click("GameUIManager/Root/Modals/ModalConfirm/BtnOK");
			TestFiles.RunUntil(() => Line == "The library door is locked.");
			Click("GameUIManager/Root/GameUI/BtnHome");
			AtMenu();
			// An unreadable local save counts as none: the episode starts at its first line.
			FileIOManager.Instance.Write(Path.Combine(Application.persistentDataPath, "saves", "1", "101", "1.json"), new byte[] { 1 });
			Click(Menu + "MainMenu/BtnPlay");
			TestFiles.RunUntil(() => Line == "The library door is locked.");
			Key(KeyCode.Return);
			TestFiles.RunUntil(() => Line == "Welcome to Moonlit Academy, Mia.");
			// The server keeps saves under "drama/episode/slot". Its copy reaching command 4 shows
			// the save after the second line was uploaded.
			TestFiles.RunUntil(() => m_server.m_storySaves.TryGetValue("1/101/1", out var s) && s["command_id"].AsString() == "4");
			Click("GameUIManager/Root/GameUI/BtnHome");
			AtMenu();
			// Going home releases the story engine.
			Assert.Null(GameManager.Instance.Engine);

			Click(Menu + "MainMenu/BtnContinueGame");
			// Continue resumes at the saved second line, not the first.
			TestFiles.RunUntil(() => Line == "Welcome to Moonlit Academy, Mia.");
			Click("GameUIManager/Root/GameUI/BtnHome");
			AtMenu();

			Click(Menu + "MainMenu/BtnNewGame");
			// With a save present, New game asks first, using the EPISODE_DATA_RESET text.
			Assert.Equal(MasterDataManager.Instance.I18N("EPISODE_DATA_RESET"), Find("GameUIManager/Root/Modals/ModalConfirm/Message").GetComponent<Text>().text);
			Click("GameUIManager/Root/Modals/ModalConfirm/BtnOK");
			TestFiles.RunUntil(() => Line == "The library door is locked.");
			// The new game's save falls back to command 2, the first line. LoadSaveData may give
			// null until the save is written, hence ?.
			TestFiles.RunUntil(() => GameManager.Instance.LoadSaveData(1, 101, 1)?.CommandId == 2);
		}

		[Fact]
		public void ChapterChangeStartsAChapterOfTheServedEpisodeAndTheSaveFollows()
		{
			EngineHost.DebugBuild = true;
			StartAtMenu();
			UserDataManager.Instance.SetCharacterName("Mia");
			Click(Menu + "MainMenu/BtnPlay");
			TestFiles.RunUntil(() => Line == "The library door is locked.");
			Click("GameUIManager/Root/GameUI/BtnMenu");
			EngineHost.RunFrame(1f / 60f);
			// The row is found by its label; Single fails if there is none or more than one.
			Find("GameUIManager/Root/Modals/GameSettingUI/Content").GetComponentsInChildren<SettingItem>()
				.Single(r => r.GetComponentInChildren<Text>().text == "CHAPTER CHANGE").GetComponent<Button>().onClick.Invoke();
			EngineHost.RunFrame(1f / 60f);
			var rows = Find("GameUIManager/Root/Modals/ModalChapterList/Content").GetComponentsInChildren<SettingItem>();
			Assert.Equal(new[] { "Chapter 1", "Chapter 2" }, rows.Select(r => r.GetComponentInChildren<Text>().text));
			// Row 1 is Chapter 2, whose line is the one the prologue ends with.
			rows[1].GetComponent<Button>().onClick.Invoke();
			TestFiles.RunUntil(() => Line == "You found it, Mia!");
			Assert.Null(Find("GameUIManager/Root/Modals/ModalChapterList"));
			// The save follows the chapter jump.
			Assert.Equal(2, GameManager.Instance.LoadSaveData(1, 101, 1).ChapterId);
			// The served drama goes on after it: the episode's end returns to the menu.
			Key(KeyCode.Return);
			Key(KeyCode.Return);
			TestFiles.RunUntil(() => Find(Menu + "MainMenu/BtnPlay") != null);
		}

		[Fact]
		public void NicknameFromTheMenuShowsInTheStoryAndReachesTheServer()
		{
			StartAtMenu();
			Click(Menu + "MainMenu/BtnUserSettings");
			TestFiles.RunUntil(() => Find(Input + "Input") != null);
			Find(Input + "Input").GetComponent<InputField>().text = "Rin";
			Click(Input + "BtnOK");
			// The nickname from the modal is stored within the OK click's frame.
			Assert.Equal("Rin", UserDataManager.Instance.UserStatus.NickName);
			Click(Menu + "MainMenu/BtnGoSettings");
			TestFiles.RunUntil(() => Find(Menu + "Settings/InpNickName") != null);
			EngineHost.RunFrames(30);
			Find(Menu + "Settings/InpNickName").GetComponent<InputField>().text = "Kai";
			Click(Menu + "Settings/BtnSavePlayerName");
			Click(Menu + "Settings/BtnBack");
			AtMenu();
			Click(Menu + "MainMenu/BtnPlay");
			TestFiles.RunUntil(() => Line == "The library door is locked.");
			Key(KeyCode.Return);
			// The story uses the name saved last from Settings.
			TestFiles.RunUntil(() => Line == "Welcome to Moonlit Academy, Kai.");
			// The status is fetched again from the server, so the name checked came back from it.
			Call((ok, err) => ApiManager.Instance.RequestUserStatus(ok, err));
			Assert.Equal("Kai", UserDataManager.Instance.UserStatus.NickName);
		}

		[Fact]
		public void ExitFadesOutAndEndsThePlayer()
		{
			StartAtMenu();
			Click(Menu + "MainMenu/BtnExit");
			// Exit does not quit at once: the screen fades first, and the menu is gone by the time
			// the quit is requested.
			Assert.False(EngineHost.QuitRequested);
			TestFiles.RunUntil(() => EngineHost.QuitRequested);
			Assert.Null(Find(Menu + "MainMenu"));
		}
	}
}
