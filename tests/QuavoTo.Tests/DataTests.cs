/*
 * Tests that MessagePack responses fill the master and user data managers, that API requests
 * round-trip through a local GameServer, and how DownloadManager handles caching, hash checks,
 * encryption and queue limits. The constructor gives each test a fresh engine state, its own
 * temporary data root and a running server. Dispose waits for the download queue to drain, then
 * stops the server, clears the resources provider, deletes the temporary root and restores the
 * previous one. M and L build MessagePack maps and lists inline, and Call turns the success/error
 * callback pair into a blocking bool by running frames. TestHttp replaces GameServer where a test
 * needs a fixed body and hash header, a request count, or responses held back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MsgPack;
using QuavoTo;
using QuavoTo.Server;
using UnityEngine;
using Xunit;

namespace QuavoTo.Tests
{
	public class DataTests : IDisposable
	{
		/// <summary>
		/// Field initializers run before the constructor body, so this captures the root in use
		/// before EngineHost.Reset and the temporary root below; Dispose puts it back.
		/// </summary>
		readonly string m_oldDataRoot = EngineHost.DataRoot;
		readonly GameServer m_server;

		public DataTests()
		{
			EngineHost.Reset();
			// The "N" format gives 32 hex digits with no dashes, so every test instance gets its
			// own directory and never reads files cached by another run.
			EngineHost.DataRoot = Path.Combine(Path.GetTempPath(), "QuavoToDataTests", Guid.NewGuid().ToString("N"));
			m_server = new GameServer().Start();
			// Every NetworkManager request in these tests goes to this server until the next
			// test's constructor replaces the URL.
			NetworkManager.ServerUrl = m_server.Url;
		}

		public void Dispose()
		{
			// DownloadManager's queue check keeps static flags: let its loop end before the next test resets the scene.
			if (DownloadManager.IsInstantiated())
			{
				TestFiles.RunUntil(() => DownloadManager.Instance.DownloadQueue.Count == 0);
				EngineHost.RunFrames(2);
			}
			m_server.Dispose();
			// Tests that install a FileProvider would otherwise leave it in place for the next
			// test.
			ResourcesProvider.provider = null;
			FileUtil.Delete(EngineHost.DataRoot);
			EngineHost.DataRoot = m_oldDataRoot;
		}

		/// <summary>
		/// Arguments alternate key and value: M("a", 1, "b", 2) gives {a: 1, b: 2}. With an odd
		/// count, kv[i + 1] runs past the end of the array and throws.
		/// </summary>
		static MessagePackObject M(params MessagePackObject[] kv)
		{
			var map = new MessagePackObjectDictionary();
			for (int i = 0; i < kv.Length; i += 2)
				map.Add(kv[i], kv[i + 1]);
			return new MessagePackObject(map);
		}

		static MessagePackObject L(params MessagePackObject[] items) => new MessagePackObject(items.ToList());

		static MessagePackObject Drama(int id, string package) =>
			M("drama_id", id, "title", "T" + id, "package_name", package, "prologue_episode_id", id * 100,
				"images", L("a", "b", "c", "d", "http://x/banner" + id), "episodes", L(M("episode_id", id * 100, "drama_id", id, "title", "P")));

		/// <summary>Calls the request with its two callbacks and runs frames until one of them ran; true on success.</summary>
		static bool Call(Action<Action, Action> request)
		{
			// The nullable tells "no callback yet" apart from failure; once RunUntil returns, one
			// of the callbacks has set it, so .Value has a value.
			bool? result = null;
			request(() => result = true, () => result = false);
			TestFiles.RunUntil(() => result.HasValue);
			return result.Value;
		}

		[Fact]
		public void ResponsesFillMasterAndUserData()
		{
			var mdm = MasterDataManager.Instance;
			mdm.ResponseDramaList(L(Drama(1, "p1")));
			// The second manifest names drama 9, which the list above never loaded. Unpacking it
			// does not throw, and drama 1 still ends up with exactly one manifest, with its "key"
			// stored as encryption_key.
			ArchivedManifestResponse.Unpack(M("020007", L(M("drama_id", 1, "url", "u", "hash", "h", "key", "k", "serial", 3), M("drama_id", 9, "url", "gone"))));
			var d1 = mdm.GetDramaMasterData("p1");
			Assert.Equal("k", d1.ManifestList.Single().encryption_key);
			Assert.Equal("http://x/banner1", d1.GetUrl(ImageType.banner));
			Assert.Equal(100, mdm.GetEpisodeMasterData(100).EpisodeId);

			// Each response reads only its own numbered key, here "020001", and ignores the
			// others. The next line shows that a missing key leaves drama null rather than
			// throwing.
			Assert.Equal("T2", ProductPageResponse.Unpack(M("020001", Drama(2, "p2"), "other", 1)).drama.Title);
			Assert.Null(ProductPageResponse.Unpack(M("x", 1)).drama);
			Assert.Equal("n", DramaResourceResponse.Unpack(M("020002", L(M("name", "n", "url", "u")))).resources.Single().Name);
			// The search payload is a list that wraps the list of dramas.
			// ResponsesRejectWrongShapes shows that an empty outer list throws.
			var search = DramaSearchResponse.Unpack(M("020005", L(L(M("drama_id", 4, "title", "S", "new_flg", 1, "package_name", "p4")))));
			Assert.Equal(new[] { 4 }, search.DramaList.Select(d => d.DramaId));

			// A six-element product has DealFlg false, and the nine-element one carries true as
			// its last element. An exchange product's second element, 3, is its AssetGroupId.
			var shop = ShopProductResponse.Unpack(M("060001", L(L(1, 2, "t", "d", "sku", "$1"), L(2, 1, "t", "d", "sku2", "$2", 10, 5, true)),
				"060002", L(L(7, 3, "x", "y", 10, 50))));
			Assert.Equal(new[] { false, true }, shop.ProductList.Select(p => p.DealFlg));
			Assert.Equal(3, shop.ExchangeProductList.Single().AssetGroupId);

			// In the record, 5 at index 0 is the product id, 2 at index 6 becomes the master
			// data's Rubies, and 42 at index 8 lands in the user data's LocalProducts.
			LocalProductsResponse.Unpack(M("080001", L(L(5, "key", 1, 1, 0, 0, 2, 3, 42))));
			Assert.Equal(42, UserDataManager.Instance.LocalProducts[5]);
			Assert.Equal(2, mdm.LocalProducts[5].Rubies);

			Assert.Equal("https://s", StoreUrlResponse.Unpack(M("010003", M("url", "https://s", "x", "y"))).url);
			// An unknown key gives an empty url, not null.
			Assert.Equal("", StoreUrlResponse.Unpack(M("999999", 1)).url);

			UserStatusResponse.Unpack(M("050001", M("language_id", 2, "ruby", 3, "ticket", 4, "point", 5, "identifier", "me")));
			var status = UserDataManager.Instance.UserStatus;
			Assert.Equal((2, 3, 4, 5, "me"), (status.LanguageId, status.Ruby, status.TicketNum, status.Point, status.identifier));
			UserStoryEndResponse.Unpack(M("050017", M("point", 30)));
			Assert.Equal(30, UserDataManager.Instance.EpisodeBonus["point"]);

			Assert.Equal(new[] { "1", "2" }, AndroidPurchaseResponse.Unpack(M("060006", L("1", "2"))));
			// Only "060005" is read for iOS; the "060006" list beside it is ignored.
			Assert.Equal(new[] { "3" }, IosPurchaseResponse.Unpack(M("060005", L("3"), "060006", L("9"))));
			Assert.NotNull(DummyPurchaseResponse.Unpack(M("060003", true)));
			UserStoryResetResponse.Unpack(M("050005", true));
			UserStorySaveResponse.Unpack(M("050004", true));

			// Only the lower-case "id" is read: LanguageId comes out 2, not the 9 under "ID".
			var lang = LanguageMasterData.Unpack(M("id", 2, "title", "Ja", "version", "3", "iso", "ja", "ID", 9));
			Assert.Equal((2, "Ja", "3", "ja"), (lang.LanguageId, lang.Title, lang.Version, lang.isoName));
			// Both key and value are trimmed, including the trailing newline.
			var text = I18nMasterData.Unpack(L(" KEY ", " value\n"));
			Assert.Equal(("KEY", "value"), (text.I18nKey, text.I18nValue));
		}

		[Fact]
		public void ResponsesRejectWrongShapes()
		{
			// Seven elements: Num present without Bonus and DealFlg.
			Assert.Throws<ArgumentOutOfRangeException>(() => ShopProductMasterData.Unpack(L(1, 2, "t", "d", "s", "p", 10)));
			// DealFlg as 0/1 instead of a boolean, an int as text, a key that is not text.
			Assert.Throws<InvalidOperationException>(() => ShopProductMasterData.Unpack(L(1, 2, "t", "d", "s", "p", 1, 2, 1)));
			Assert.Throws<InvalidOperationException>(() => LanguageMasterData.Unpack(M("id", "2")));
			Assert.Throws<InvalidOperationException>(() => UserStatusResponse.Unpack(M(1, M())));
			// An empty outer search list, local products without their key, a short local product.
			Assert.Throws<ArgumentOutOfRangeException>(() => DramaSearchResponse.Unpack(M("020005", L())));
			Assert.Throws<ArgumentNullException>(() => LocalProductsResponse.Unpack(M("999999", L())));
			Assert.Throws<ArgumentOutOfRangeException>(() => LocalProductMasterData.Unpack(L(1, "k", 1)));
			// Unlike the cases above, a missing key here yields null resources rather than an
			// exception.
			Assert.Null(DramaResourceResponse.Unpack(M("x", 1)).resources);
		}

		[Fact]
		public void LoginLanguageAndTextRequestsReachTheServer()
		{
			var api = ApiManager.Instance;
			Assert.True(Call((ok, err) => api.RequestLanguageList(ok, err)));
			// The test server offers languages 1 and 2.
			Assert.Equal(new[] { 1, 2 }, MasterDataManager.Instance.LanguageList.Select(l => l.LanguageId));

			Assert.True(Call((ok, err) => api.RequestUserStatus(ok, err)));
			// Before any selection, the server reports language 0.
			Assert.Equal(0, UserDataManager.Instance.UserStatus.LanguageId);
			// Language 99 is not on the server's list, so the error callback runs.
			Assert.False(Call((ok, err) => api.RequestLanguageSelect(99, ok, err)));
			Assert.True(Call((ok, err) => api.RequestLanguageSelect(2, ok, err)));
			Assert.Equal(2, UserDataManager.Instance.UserStatus.LanguageId);

			// No cached text exists yet for language 2 in this fresh data root.
			Assert.False(MasterDataManager.Instance.LoadLocalI18n(2));
			Assert.True(Call((ok, err) => api.RequestI18nMaster(2, ok, err)));
			Assert.Equal("言語", MasterDataManager.Instance.I18N("SETTING_LANGUAGE"));
			// A key with no text comes back unchanged.
			Assert.Equal("NO_SUCH_KEY", MasterDataManager.Instance.I18N("NO_SUCH_KEY"));

			// The local cache: read back by a fresh manager, refused once the language's version changes.
			UnityEngine.Object.DestroyImmediate(MasterDataManager.Instance.gameObject);
			// A fresh manager has no texts loaded, so the key itself comes back.
			Assert.Equal("SETTING_LANGUAGE", MasterDataManager.Instance.I18N("SETTING_LANGUAGE"));
			// The list is fetched again so that LoadLocalI18n has the language's version to
			// compare with the cache.
			Assert.True(Call((ok, err) => api.RequestLanguageList(ok, err)));
			Assert.True(MasterDataManager.Instance.LoadLocalI18n(2));
			Assert.Equal("言語", MasterDataManager.Instance.I18N("SETTING_LANGUAGE"));
			// With the version changed to "2", the cached text no longer matches, so the load
			// below is refused.
			MasterDataManager.Instance.LanguageList.Single(l => l.LanguageId == 2).Version = "2";
			Assert.False(MasterDataManager.Instance.LoadLocalI18n(2));
		}

		[Fact]
		public void ShopSearchAndDebugRequestsReachTheServer()
		{
			var api = ApiManager.Instance;
			Assert.True(Call((ok, err) => api.RequestShopProduct(ok, err)));
			var shop = MasterDataManager.Instance.ShopProductResponseData;
			// The server's shop has four products and three exchange products.
			Assert.Equal(4, shop.ProductList.Count);
			Assert.Equal(3, shop.ExchangeProductList.Count);

			Assert.True(Call((ok, err) => api.RequestDramaSearch("harbor", ok, err)));
			Assert.Equal(new[] { 2 }, MasterDataManager.Instance.DramaSearchResponseData.DramaList.Select(d => d.DramaId));

			Assert.True(Call((ok, err) => api.RequestDebugAssetGrant(UserAsset.UserAssetType.RUBY, 7, ok, err)));
			Assert.True(Call((ok, err) => api.RequestDebugAssetGrant(UserAsset.UserAssetType.POINT, 1, ok, err)));
			var status = UserDataManager.Instance.UserStatus;
			// Since init below restores 5 rubies, these figures fit a starting balance of 5 rubies
			// and 100 points: 5 + 7 = 12 and 100 + 1 = 101.
			Assert.Equal((12, 101), (status.Ruby, status.Point));
			Assert.True(Call((ok, err) => api.RequestDebugAssetInit(ok, err)));
			Assert.Equal(5, UserDataManager.Instance.UserStatus.Ruby);

			Assert.True(Call((ok, err) => api.RequestLanguageSelect(1, ok, err)));
			// After debug init, the status read back shows language 0 again, even though language
			// 1 was just selected.
			Assert.True(Call((ok, err) => api.RequestDebugInit(ok, err)));
			Assert.True(Call((ok, err) => api.RequestUserStatus(ok, err)));
			Assert.Equal(0, UserDataManager.Instance.UserStatus.LanguageId);

			Assert.True(Call((ok, err) => NetworkManager.Instance.OauthRequest(ok, err)));
			Assert.False(string.IsNullOrEmpty(NetworkManager.Instance.AccessToken));
		}

		[Fact]
		public void StorySaveBatchIsStoredAndReset()
		{
			var save = new UserSaveData { DramaId = 1, EpisodeId = 100, ChapterId = 2, CommandId = 7, SaveSlot = 1, IsDirty = true };
			save.Data.Assign("love = 3");
			var request = new UserStorySaveRequest { SaveData = save, DramaSaveData = new UserDramaSaveData { IsDirty = true, DramaId = 1, NickName = "Mia" } };
			// packed holds one call per dirty part: "050004" for the save slot and "050015" for
			// the drama data.
			var calls = request.packed.Select(c => c.AsDictionary()).ToList();
			Assert.Equal(new[] { "050004", "050015" }, calls.Select(c => c["id"].AsString()));
			Assert.Equal("7", calls[0]["command_id"].AsString());
			Assert.Contains("love", calls[0]["data"].AsString());
			// A default save with no drama data packs no calls at all.
			Assert.Empty(new UserStorySaveRequest { SaveData = new UserSaveData() }.packed);

			Assert.True(Call((ok, err) => ApiManager.Instance.Request(request, UserStorySaveResponse.Unpack, ok, err)));
			// The server keys saves by drama, episode and save slot: 1/100/1.
			Assert.Equal("7", m_server.m_storySaves["1/100/1"]["command_id"].AsString());
			Assert.True(Call((ok, err) => ApiManager.Instance.RequestUserStoryReset(save, ok, err)));
			Assert.Empty(m_server.m_storySaves);
		}

		[Fact]
		public void FailedCallRunsTheErrorCallback()
		{
			// With the server stopped the request cannot connect, so only the error callback runs
			// and no status is stored.
			m_server.Dispose();
			Assert.False(Call((ok, err) => ApiManager.Instance.RequestUserStatus(ok, err)));
			Assert.Null(UserDataManager.Instance.UserStatus);
		}

		[Fact]
		public void LoginRequestFillsDataAndFetchesRecommendedBanners()
		{
			// Cached files are read back from disk by path through this provider, so it must be
			// installed before login starts the banner downloads.
			ResourcesProvider.provider = new FileProvider();
			Assert.True(Call((ok, err) => ApiManager.Instance.RequestLogin(ok, err)));
			var mdm = MasterDataManager.Instance;
			Assert.Equal("Moonlit Academy", mdm.GetDramaMasterData(mdm.RecommendDramaList.Single().DramaId).Title);
			Assert.Equal(2, mdm.GetDramaMasterData("com.quavoto.harbor").DramaId);
			Assert.Equal(2, mdm.LanguageList.Count);
			// The status shows 6 rubies, and the login bonus records 1 ruby.
			Assert.Equal((6, 1), (UserDataManager.Instance.UserStatus.Ruby, UserDataManager.Instance.LoginBonus["ruby"]));
			string banner = mdm.GetDramaMasterData(1).GetUrl(ImageType.banner);
			// Login queues the recommended drama's banner; the test ends only once it is
			// downloaded and cached.
			TestFiles.RunUntil(() => DownloadManager.Instance.DownloadQueue.Count == 0 && DownloadManager.IsCached(banner));
		}

		/// <summary>A test HTTP server: answers each request with handler's bytes and headers, counting requests.</summary>
		class TestHttp : IDisposable
		{
			readonly HttpListener m_listener = new HttpListener();
			/// <summary>
			/// The event starts set, so responses go out at once; Reset holds every response until
			/// Set, which Dispose calls so held work items can finish.
			/// </summary>
			public readonly ManualResetEventSlim Release = new ManualResetEventSlim(true);
			public int Requests;
			public string Url;

			public TestHttp(byte[] body, string hash)
			{
				// Port 0 lets the OS pick a free port; the probe is stopped so that HttpListener
				// can take the same port number.
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
				probe.Stop();
				m_listener.Prefixes.Add(Url);
				m_listener.Start();
				new Thread(() =>
				{
					while (true)
					{
						HttpListenerContext c;
						// GetContext throws once Dispose closes the listener, and that ends this
						// loop.
						try { c = m_listener.GetContext(); } catch (Exception) { return; }
						// Requests are counted on arrival, before Release, so held requests count
						// too. Interlocked is used because the test thread reads the count.
						Interlocked.Increment(ref Requests);
						ThreadPool.QueueUserWorkItem(_ =>
						{
							Release.Wait();
							try
							{
								c.Response.AddHeader("x-amz-meta-customhash", hash);
								c.Response.OutputStream.Write(body, 0, body.Length);
								c.Response.Close();
							}
							catch (Exception) { }
						});
					}
				}) { IsBackground = true }.Start();
			}

			public void Dispose() { Release.Set(); m_listener.Close(); }
		}

		class FileProvider : ResourcesProvider
		{
			/// <summary>
			/// A missing file yields null rather than an exception.
			/// </summary>
			protected override byte[] LoadDataImplementation(string name) => File.Exists(name) ? File.ReadAllBytes(name) : null;
		}

		[Fact]
		public void DownloadTextureCachesAndLoadsFromCache()
		{
			ResourcesProvider.provider = new FileProvider();
			string url = m_server.Url + "files/banner2.png";
			var got = new List<Texture2D>();
			DownloadManager.Instance.DownloadTexture(url, new Dictionary<string, object>(), got.Add);
			TestFiles.RunUntil(() => got.Count == 1);
			// The server's banner2.png decodes to 8×4.
			Assert.Equal((8, 4), (got[0].width, got[0].height));
			Assert.True(DownloadManager.IsCached(url));

			// Served from the cache with the server gone: at once, and only once.
			m_server.Dispose();
			bool failed = false;
			// A cache hit runs the callback at once, inside DownloadTexture, as the next line
			// checks.
			DownloadManager.Instance.DownloadTexture(url, new Dictionary<string, object>(), got.Add, null, () => failed = true);
			Assert.Equal(2, got.Count);
			EngineHost.RunFrames(2);
			// After the queue drains, the count is still 2 and no failure ran, so nothing further
			// reached the callbacks.
			TestFiles.RunUntil(() => DownloadManager.Instance.DownloadQueue.Count == 0);
			EngineHost.RunFrames(2);
			Assert.False(failed);
			Assert.Equal(2, got.Count);
			Assert.Equal(8, got[1].width);

			// Past 300 hours the cached file no longer counts.
			string cached = Directory.GetFiles(Path.Combine(FileIOManager.TemporaryCachePath, "cache")).Single();
			// 301 hours is past the 300-hour limit, so the file no longer counts as cached and the
			// server, now gone, must be asked again.
			File.SetLastWriteTimeUtc(cached, DateTime.UtcNow.AddHours(-301));
			Assert.False(DownloadManager.IsCached(url));
			DownloadManager.Instance.DownloadTexture(url, new Dictionary<string, object>(), got.Add, null, () => failed = true);
			TestFiles.RunUntil(() => failed);
			Assert.False(File.Exists(cached) && DownloadManager.IsCached(url));
		}

		[Fact]
		public void HashMismatchRetriesThenFails()
		{
			// "0000" never matches the body, so every attempt fails its hash check.
			using (var http = new TestHttp(new byte[] { 1, 2, 3 }, "0000"))
			{
				int failures = 0, successes = 0;
				var param = new Dictionary<string, object> { { "retry", 2 } };
				DownloadManager.Instance.DownloadTexture(http.Url + "t.png", param, t => successes++, null, () => failures++);
				TestFiles.RunUntil(() => failures == 1);
				// With retry 2 there are 1 + 2 = 3 requests before the single failure. The retry
				// entry in the caller's dictionary is counted down to 0.
				Assert.Equal((3, 0, 0), (http.Requests, successes, (int)param["retry"]));

				string path = Path.Combine(EngineHost.DataRoot, "assets", "a.bin");
				DownloadManager.Instance.DownloadAsset(http.Url + "a.bin", path, new Dictionary<string, object>(), () => successes++, () => failures++);
				TestFiles.RunUntil(() => failures == 2);
				// A download that fails the hash check writes no file.
				Assert.False(File.Exists(path));
			}
		}

		[Fact]
		public void DownloadAssetWritesPlainOrEncrypted()
		{
			byte[] plain = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Server", "files", "drama1-manifest.txt"));
			string url = m_server.Url + "files/drama1-manifest.txt", path = Path.Combine(EngineHost.DataRoot, "assets", "m.txt");
			int done = 0;
			DownloadManager.Instance.DownloadAsset(url, path, new Dictionary<string, object>(), () => done++, null);
			TestFiles.RunUntil(() => done == 1);
			Assert.Equal(plain, File.ReadAllBytes(path));

			DownloadManager.Instance.DownloadAsset(url, path, new Dictionary<string, object> { { "encryption_key", "k" } }, () => done++, null);
			TestFiles.RunUntil(() => done == 2);
			byte[] hidden = File.ReadAllBytes(path);
			// With a key, the file is 16 leading bytes plus the data padded to whole 16-byte
			// blocks, always at least one byte of padding: 100 plain bytes give 16 + (6 + 1) × 16
			// = 128.
			Assert.Equal(16 + (plain.Length / 16 + 1) * 16, hidden.Length);
			Assert.NotEqual(plain, hidden.Skip(16).Take(plain.Length).ToArray());

			bool failed = false;
			// A path the server does not have runs the failure callback.
			DownloadManager.Instance.DownloadAsset(m_server.Url + "files/none", path, new Dictionary<string, object>(), null, () => failed = true);
			TestFiles.RunUntil(() => failed);
		}

		[Fact]
		public void QueueLimitsAndDestroyAllDownload()
		{
			using (var http = new TestHttp(new byte[] { 1 }, ""))
			{
				// Responses are held, so remote downloads stay running and the queue limits can be
				// seen.
				http.Release.Reset();
				string local = Path.Combine(EngineHost.DataRoot, "local.bin");
				FileIOManager.Instance.Write(local, new byte[] { 1 });
				var logged = new List<LogType>();
				Application.LogCallback log = (m, st, type) => logged.Add(type);
				Application.logMessageReceived += log;
				bool called = false;
				DownloadManager.Instance.DownloadAsset(http.Url + "a", local + ".2", new Dictionary<string, object>(), () => called = true, () => called = true);
				var remote = Enumerable.Range(0, 6).Select(i => new WWW2(http.Url + i)).ToList();
				var files = Enumerable.Range(0, 4).Select(i => new WWW2("file://" + local)).ToList();
				// The first (the asset) starts at once, the rest at the queue's next check: 5 remote and 3 local at a time.
				Assert.Equal(0, remote.Count(w => w.Started));
				EngineHost.RunFrame(1f / 60f);
				// One check fills the slots: 4 remote, because the asset holds the fifth, and 3
				// local.
				Assert.Equal((4, 3), (remote.Count(w => w.Started), files.Count(w => w.Started)));
				TestFiles.RunUntil(() => files.All(w => w.Started));
				// Local files finish without the server, which frees their slots, while remote
				// slots stay full because responses are still held.
				Assert.Equal(4, remote.Count(w => w.Started));

				// Aborted downloads end without a callback (the asset download used to read the dropped WWW).
				DownloadManager.Instance.DestroyAllDownload();
				TestFiles.RunUntil(() => DownloadManager.Instance.DownloadQueue.Count == 0);
				EngineHost.RunFrames(2);
				Application.logMessageReceived -= log;
				// Every remote WWW2 ends done with its W3 dropped.
				Assert.True(remote.All(w => w.isDone && w.W3 == null));
				Assert.False(called);
				// Any exception logged during the abort would show up in this list.
				Assert.DoesNotContain(LogType.Exception, logged);
				Assert.Empty(DownloadManager.Instance.CurrentDownloads);
			}
		}
	}
}
