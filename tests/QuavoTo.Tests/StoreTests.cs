/*
 * Builds the store app's scenes against a GameServer that keeps its user in a state file under a
 * per-test data root, and checks screens, banners, search, settings, product settings, review
 * prompts and the login bonus. The constructor creates a managers object with ApiManager,
 * DownloadManager and AppManager, captures console output so OpenURL lines can be read, and logs
 * in. Dispose restores the console, lets pending downloads finish, stops the server and deletes
 * the data root. Most tests begin with Open, which builds the store scene, waits for five banners
 * and the prize notice, and closes the notice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuavoTo.Player;
using QuavoTo.Server;
using RuntimeEngine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuavoTo.Tests
{
	/// <summary>The store app's pages as `--store` builds them, against the server stand-in.</summary>
	public class StoreTests : IDisposable
	{
		/// <summary>
		/// Not readonly: the login bonus test stops the server and sets this to null so that Login
		/// starts a new one on the same state file.
		/// </summary>
		GameServer m_server;
		readonly StringWriter m_out = new StringWriter();
		readonly TextWriter m_oldOut = Console.Out;
		const string Screens = "UIManager/Screens/", Modals = "GameUIManager/Root/Modals/";

		public StoreTests()
		{
			EngineHost.Reset();
			EngineHost.DebugBuild = false;
			// A GUID folder keeps each test's files and server state apart.
			EngineHost.DataRoot = Path.Combine(Path.GetTempPath(), "QuavoToStoreTests", Guid.NewGuid().ToString("N"));
			EngineHost.ResourceRoot = TestFiles.SourceResources();
			// Opening an address writes an "OpenURL" line to the console here, so the tests assert
			// on the captured text.
			Console.SetOut(m_out);
			var managers = new GameObject("Managers");
			managers.AddComponent<ApiManager>();
			managers.AddComponent<DownloadManager>();
			managers.AddComponent<AppManager>();
			Login();
		}

		static string StatePath => Path.Combine(EngineHost.DataRoot, "server-user");

		/// <summary>Starts the server stand-in on the user state file unless it runs, and logs in.</summary>
		void Login()
		{
			if (m_server == null)
			{
				// Built on StatePath, so a server started again keeps the same user.
				m_server = new GameServer(0, null, StatePath).Start();
				NetworkManager.ServerUrl = m_server.Url;
			}
			bool loggedIn = false;
			// The success callback sets the flag, and RunUntil pumps frames until it does.
			ApiManager.Instance.RequestLogin(() => loggedIn = true, null);
			TestFiles.RunUntil(() => loggedIn);
		}

		public void Dispose()
		{
			Console.SetOut(m_oldOut);
			// Replies still on their way may start downloads: let them and DownloadManager's queue loop end.
			for (int i = 0; i < 3; i++)
			{
				TestFiles.RunUntil(() => DownloadManager.Instance.DownloadQueue.Count == 0);
				System.Threading.Thread.Sleep(30);
				EngineHost.RunFrames(2);
			}
			m_server.Dispose();
			ResourcesProvider.provider = null;
			// The data root is deleted last, after the server holding the state file has stopped.
			FileUtil.Delete(EngineHost.DataRoot);
		}

		static GameObject Find(string path) => GameObject.Find(path);
		static string TextAt(string path) => Find(path).GetComponent<Text>().text;
		static void Click(string path)
		{
			var go = Find(path);
			// A missing object fails with its path instead of a NullReferenceException.
			Assert.True(go != null, "no " + path);
			var toggle = go.GetComponent<Toggle>();
			if (toggle != null) toggle.isOn = !toggle.isOn;
			else go.GetComponent<Button>().onClick.Invoke();
			EngineHost.RunFrame(1f / 60f);
		}
		/// <summary>
		/// Single fails unless exactly one screen is active.
		/// </summary>
		static string Shown() => Find("UIManager/Screens").transform.Cast<Transform>().Single(t => t.gameObject.activeSelf).name;
		static ScrollSlider Slider => Find(Screens + "TopScreen/Slider").GetComponent<ScrollSlider>();
		/// <summary>
		/// Each banner's local x divided by 620 gives its slot: 0 is the centre and ±1 are its
		/// neighbours.
		/// </summary>
		static List<float> Slots() => Find(Screens + "TopScreen/Slider/Wrap").transform.Cast<Transform>().Select(t => t.localPosition.x / 620f).ToList();

		/// <summary>The store scene with its banners loaded and the login bonus notice closed.</summary>
		void Open()
		{
			StoreScene.Build();
			// Both the five banners and the prize notice have to appear before the notice is
			// closed.
			TestFiles.RunUntil(() => Find(Screens + "TopScreen/Slider/Wrap").transform.childCount == 5 && Find(Modals + "ModalRubyPrize") != null);
			Click(Modals + "ModalRubyPrize/BtnOK");
		}

		/// <summary>
		/// Press at x, move to toX, release, one frame each; with toX equal to x it is a plain
		/// click.
		/// </summary>
		void Tap(float x, float y, float toX)
		{
			EngineHost.SetMousePosition(x, y);
			EngineHost.SetMouseButton(0, true);
			EngineHost.RunFrame(1f / 60f);
			EngineHost.SetMousePosition(toX, y);
			EngineHost.RunFrame(1f / 60f);
			EngineHost.SetMouseButton(0, false);
			EngineHost.RunFrame(1f / 60f);
		}

		[Fact]
		public void ScreensHeadersAndFooterNavigate()
		{
			Open();
			Assert.Equal("TopScreen", Shown());
			// The header fills AssetItem with two items.
			Assert.Equal(2, Find(Screens + "TopScreen/Header/AssetItem").transform.childCount);
			Click(Screens + "TopScreen/Header/BtnSearch");
			Assert.Equal("SearchScreen", Shown());
			Click(Screens + "SearchScreen/Header/BtnBack");
			Assert.Equal("TopScreen", Shown());
			// Headers fill their items once, however often their screen shows.
			Assert.Equal(2, Find(Screens + "TopScreen/Header/AssetItem").transform.childCount);
			Click("UIManager/DefaultFooter/BtnMyPage");
			Assert.Equal("MyPageScreen", Shown());
			Click("UIManager/DefaultFooter/BtnShop");
			Assert.Equal("ShopScreen", Shown());
			Click("UIManager/DefaultFooter/BtnTop");
			Assert.Equal("TopScreen", Shown());
			Click("UIManager/DefaultFooter/BtnSetting");
			Assert.NotNull(Find(Modals + "ModalSetting"));
			// Back from the language and debug setting screens leads to the setting screen, and
			// back from that leads to the top.
			UIManager.ChangeScreen("Prefabs/Screens/LanguageScreen");
			Click(Screens + "LanguageScreen/Header/BtnBack");
			Assert.Equal("SettingScreen", Shown());
			UIManager.ChangeScreen("Prefabs/Screens/DebugSettingScreen");
			Click(Screens + "DebugSettingScreen/Header/BtnBack");
			Click(Screens + "SettingScreen/Header/BtnBack");
			Assert.Equal("TopScreen", Shown());
			Find("UIManager/DefaultFooter").GetComponent<DefaultFooter>().FooterAnim(true);
			// FooterAnim(true) sets the animator's footer_full flag.
			Assert.True(Find("UIManager/DefaultFooter").GetComponent<Animator>().GetBool("footer_full"));
		}

		[Fact]
		public void BannersWrapInOrderScrollByThemselvesAndByDragAndOpenTheirPage()
		{
			Open();
			// Five banners in order: the first centred, the next two to the right, the last two
			// wrapped around to the left.
			Assert.Equal(new List<float> { 0, 1, 2, -2, -1 }, Slots());
			Assert.Equal(5, Find(Screens + "TopScreen/Slider/Dots").transform.childCount);
			TestFiles.RunUntil(() => Find(Screens + "TopScreen/Slider/Wrap").transform.GetChild(0).GetComponent<Image>().sprite != null);
			Assert.Equal("banner1.png", Find(Screens + "TopScreen/Slider/Wrap").transform.GetChild(0).GetComponent<Image>().sprite.name);
			// Every 3 s the next banner comes to the centre.
			var before = Slots();
			TestFiles.RunUntil(() => !Slots().SequenceEqual(before));
			// Each automatic step moves every slot down by one, with -2 wrapping to 2:
			// {0,1,2,-2,-1} becomes {-1,0,1,2,-2}.
			Assert.Equal(before.Select(x => x == -2 ? 2 : x - 1), Slots());
			before = Slots();
			// After 150 frames nothing has moved yet; 60 more bring the next step.
			EngineHost.RunFrames(150);
			Assert.Equal(before, Slots());
			EngineHost.RunFrames(60);
			Assert.Equal(before.Select(x => x == -2 ? 2 : x - 1), Slots());
			// A drag of 40 px snaps back; one of 100 px to the right brings the one before.
			before = Slots();
			Tap(960, 600, 1000);
			EngineHost.RunFrames(30);
			Assert.Equal(before, Slots());
			// A 100 px drag to the right moves every slot up by one, with 2 wrapping to -2.
			Tap(960, 600, 1060);
			EngineHost.RunFrames(30);
			Assert.Equal(before.Select(x => x == 2 ? -2 : x + 1), Slots());
			// Drags are not reported as clicks.
			Assert.Empty(AnalyticsHelper.Pushed.OfType<UserClickBehavior>());
			// Six banners each keep a slot of their own, in order.
			var six = new DramaGroupData { Name = "six" };
			for (int i = 0; i < 6; i++) six.BannerList.Add(new Dictionary<string, int> { { "drama_id", 1 }, { "episode_id", 0 } });
			Slider.LoadBanners(six);
			var slots = Slots();
			Assert.Equal(6, slots.Distinct().Count());
			// Each banner sits exactly one slot after the one before it, modulo 6: slots 2 then -3
			// give (-3 - 2 + 6) % 6 = 1.
			Assert.All(Enumerable.Range(0, 6), i => Assert.Equal(1f, (slots[(i + 1) % 6] - slots[i] + 6) % 6));
			// A click on the centred banner is reported and opens its drama's page.
			Tap(960, 600, 960);
			var click = AnalyticsHelper.Pushed.OfType<UserClickBehavior>().Last();
			// The report carries drama, episode, group name and the 1-based order of the centred
			// banner, the index of slot 0 plus one.
			Assert.Equal((1, 0, "six", slots.IndexOf(0) + 1), (click.did, click.eid, click.group, click.order));
			TestFiles.RunUntil(() => Shown() == "ProductScreen" && TextAt(Screens + "ProductScreen/Title") == "Moonlit Academy");
			// An episode's banner opens the episode's page over its drama's; back returns to the drama.
			Click(Screens + "ProductScreen/Header/BtnBack");
			TestFiles.RunUntil(() => Find(Screens + "TopScreen/Slider/Wrap").transform.childCount == 5);
			// With an episode id set, the banner opens the episode's page over its drama's page.
			six.BannerList.ForEach(b => b["episode_id"] = 101);
			Slider.LoadBanners(six);
			Tap(960, 600, 960);
			Assert.Equal("EpisodeScreen", Shown());
			Assert.Equal("Prologue", TextAt(Screens + "EpisodeScreen/Title"));
			Click(Screens + "EpisodeScreen/Header/BtnBack");
			Assert.Equal("ProductScreen", Shown());
			// A lone banner stays centred after a drag.
			Click(Screens + "ProductScreen/Header/BtnBack");
			TestFiles.RunUntil(() => Find(Screens + "TopScreen/Slider/Wrap").transform.childCount == 5);
			Slider.LoadBanners(new DramaGroupData { Name = "one", BannerList = { six.BannerList[0] } });
			Tap(960, 600, 1060);
			EngineHost.RunFrames(30);
			// With one banner, the wrap returns to x 0 after a 100 px drag.
			Assert.Equal(0f, Find(Screens + "TopScreen/Slider/Wrap").transform.localPosition.x);
		}

		[Fact]
		public void SearchListsTheDramasFoundOnceTheTextRests()
		{
			Open();
			Click(Screens + "TopScreen/Header/BtnSearch");
			var input = Find(Screens + "SearchScreen/Header/Input").GetComponent<InputField>();
			var content = Find(Screens + "SearchScreen/Content").transform;
			input.text = "harbor";
			// The search runs only once the text has stopped changing, so the test waits for the
			// results.
			TestFiles.RunUntil(() => content.childCount == 1);
			Assert.Equal("Harbor Lights", content.GetChild(0).GetComponentInChildren<Text>().text);
			input.text = "nothing like it";
			TestFiles.RunUntil(() => content.childCount == 0);
		}

		[Fact]
		public void SettingRowsOpenTheirAddresses()
		{
			Open();
			Click("UIManager/DefaultFooter/BtnSetting");
			EngineHost.RunFrame(1f / 60f);
			// LineItem separators are left out, so only the setting rows are compared.
			var rows = Find(Modals + "ModalSetting/Content").transform.Cast<Transform>().Select(t => t.name).Where(n => n != "LineItem");
			Assert.Equal(new[] { "UserSettingItem", "LanguageItem", "FacebookItem", "InstagramItem", "TermsItem", "PrivacyPolicyItem", "ContactItem" }, rows);
			Click(Modals + "ModalSetting/Content/ContactItem");
			// The contact row's address carries the logged-in user's id.
			Assert.Contains("OpenURL https://support.studio.example/?user_id=user-0001", m_out.ToString());
			// A debug build adds the debug options.
			EngineHost.DebugBuild = true;
			Click(Modals + "ModalSetting/BtnClose");
			Click("UIManager/DefaultFooter/BtnSetting");
			EngineHost.RunFrame(1f / 60f);
			Assert.Equal("Debug Options", Find(Modals + "ModalSetting/Content").GetComponentsInChildren<Text>().Last().text);
			// the language row lists the languages to choose from
			Click(Modals + "ModalSetting/Content/LanguageItem");
			Assert.NotNull(Find(Modals + "LoginLanguagePage/List/Language2"));
		}

		[Fact]
		public void ProductSettingsResetDeleteAndToggle()
		{
			Open();
			// A local save for drama 1, episode 101, slot 1, plus a matching server save under the
			// key "1/101/1".
			FileIOManager.Instance.Write(GameManager.SavePath(1, 101, 1), System.Text.Encoding.UTF8.GetBytes("{\"DramaId\":1,\"EpisodeId\":101,\"SaveSlot\":1,\"ChapterId\":1,\"CommandId\":5}"));
			m_server.m_storySaves["1/101/1"] = new MsgPack.MessagePackObjectDictionary();
			// the drama's downloaded manifest and one asset it names
			string manifest = GameManager.ToDramaAssetPath("com.quavoto.moonlit"), asset = GameManager.ToDramaAssetPath("cac766cf16872b792cd5563778d30d77");
			FileIOManager.Instance.Write(manifest, File.ReadAllBytes(Path.Combine(EngineHost.ResourceRoot, "..", "..", "stubs", "Server", "files", "drama1-manifest.txt")));
			// One byte is enough for the asset to count as downloaded.
			FileIOManager.Instance.Write(asset, new byte[1]);
			UIManager.OpenDramaPage(1);
			TestFiles.RunUntil(() => TextAt(Screens + "ProductScreen/Title") == "Moonlit Academy");
			Click(Screens + "ProductScreen/BtnSetting");
			EngineHost.RunFrame(1f / 60f);
			const string Rows = Modals + "ModalProductSetting/Content/";
			// Each confirmed action shows the loading overlay over the settings.
			Click(Rows + "ResetItem");
			Click(Modals + "ModalConfirm/BtnOK");
			// Confirming the reset removes the server's save.
			TestFiles.RunUntil(() => !m_server.m_storySaves.ContainsKey("1/101/1"));
			Click(Screens + "ProductScreen/BtnSetting");
			EngineHost.RunFrame(1f / 60f);
			Click(Rows + "DeleteItem");
			Click(Modals + "ModalConfirm/BtnOK");
			// Confirming the delete removes both the manifest and the asset.
			EngineHost.RunFrames(40);
			Assert.False(GameManager.ExistAssets("com.quavoto.moonlit") || File.Exists(asset));
			Click(Screens + "ProductScreen/BtnSetting");
			EngineHost.RunFrame(1f / 60f);
			// With nothing saved or downloaded, the settings show neither the reset row nor the
			// delete row.
			Assert.Null(Find(Rows + "ResetItem") ?? Find(Rows + "DeleteItem"));
			Click(Rows + "DownloadAllItem/Toggle");
			// The toggle is stored in UserLocal and saved in the UserLocal PlayerPrefs JSON.
			Assert.True(UserDataManager.Instance.UserLocal.IsDownloadFirst(1));
			Assert.Contains("\"DownloadFirstDramaIds\":[1]", PlayerPrefs.GetString("UserLocal"));
		}

		[Fact]
		public void ReviewOpensAtAChaptersEndEveryWeekAndFiveStarsOpenTheStore()
		{
			GameScene.Build();
			var local = UserDataManager.Instance.UserLocal;
			// Seconds in one day, 86400.
			long day = 24 * 3600;
			// A prompt 6 days ago is too recent; one 8 days ago lets the chapter's end open the
			// review.
			local.LastPopupReviewAt = TimeUtil.SecondsSinceEpoch - 6 * day;
			GameManager.Instance.EndChapter();
			Assert.Null(Find(Modals + "ModalReview"));
			local.LastPopupReviewAt = TimeUtil.SecondsSinceEpoch - 8 * day;
			GameManager.Instance.EndChapter();
			Assert.NotNull(Find(Modals + "ModalReview"));
			Click(Modals + "ModalReview/Star3");
			// Picking star 3 lights stars 1 to 3 and leaves star 4 off.
			Assert.Equal("StarOn", Find(Modals + "ModalReview/Star3").GetComponent<Image>().sprite.name);
			Assert.Equal("StarOff", Find(Modals + "ModalReview/Star4").GetComponent<Image>().sprite.name);
			// Under five stars: the star count is sent to analytics, a thank-you message shows,
			// and the user is not marked as reviewed.
			Click(Modals + "ModalReview/BtnSubmit");
			Assert.Equal(3, AnalyticsHelper.Pushed.OfType<ReviewAnalyticsData>().Last().star);
			Assert.Equal("REVIEW_THANK_YOU_MESSAGE", TextAt(Modals + "ModalConfirm/Message"));
			Assert.False(local.IsReviewed);
			// Five stars: reviewed, and the store's address from the server opens.
			GameUIManager.ShowModal(ModalName.MODAL_REVIEW);
			Click(Modals + "ModalReview/Star5");
			Click(Modals + "ModalReview/BtnSubmit");
			// Five stars open the store address given by the server and mark the user as reviewed.
			TestFiles.RunUntil(() => m_out.ToString().Contains("OpenURL https://store.example/quavoto"));
			Assert.True(local.IsReviewed);
			// Reviewed users are asked again once 63 days have passed.
			local.LastPopupReviewAt = TimeUtil.SecondsSinceEpoch - 30 * day;
			Assert.False(ModalReview.IsOpenPopup());
			local.LastPopupReviewAt = TimeUtil.SecondsSinceEpoch - 64 * day;
			Assert.True(ModalReview.IsOpenPopup());
			Assert.False(local.IsReviewed);
		}

		[Fact]
		public void LoginBonusShowsThePrizeNoticeOnceADay()
		{
			StoreScene.Build();
			TestFiles.RunUntil(() => Find(Modals + "ModalRubyPrize") != null && Find(Screens + "TopScreen/Slider/Wrap").transform.childCount == 5);
			// The notice lists each grant on its own line.
			Assert.Equal("ruby +1\nticket +1\npoint +10", TextAt(Modals + "ModalRubyPrize/Message"));
			Click(Modals + "ModalRubyPrize/BtnOK");
			Assert.Null(Find(Modals + "ModalRubyPrize"));
			// Closing the notice empties LoginBonus, so returning to the top does not show it
			// again.
			Assert.Empty(UserDataManager.Instance.LoginBonus);
			Click("UIManager/DefaultFooter/BtnTop");
			Assert.Null(Find(Modals + "ModalRubyPrize"));

			// The same day's next login gives none; a start with the state's day set back gives it again.
			Login();
			Assert.Empty(UserDataManager.Instance.LoginBonus);
			m_server.Dispose();
			m_server = null;
			// Latin-1 maps every byte to one character and back unchanged, so only today's date in
			// the state file is replaced with a long-past one.
			var latin1 = System.Text.Encoding.Latin1;
			string state = latin1.GetString(File.ReadAllBytes(StatePath));
			File.WriteAllBytes(StatePath, latin1.GetBytes(state.Replace(DateTime.Now.ToString("yyyy-MM-dd"), "2000-01-01")));
			// A new server reads the altered file, and this login earns the bonus again.
			Login();
			Click("UIManager/DefaultFooter/BtnTop");
			Assert.Equal("ruby +1\nticket +1\npoint +10", TextAt(Modals + "ModalRubyPrize/Message"));
		}
	}
}
