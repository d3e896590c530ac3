using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MsgPack;
using QuavoTo;
using QuavoTo.Server;
using UnityEngine;
using Xunit;

namespace QuavoTo.Tests
{
	public class DataTests : IDisposable
	{
		readonly string m_oldDataRoot = EngineHost.DataRoot;
		readonly GameServer m_server;

		public DataTests()
		{
			EngineHost.Reset();
			EngineHost.DataRoot = Path.Combine(Path.GetTempPath(), "QuavoToDataTests", Guid.NewGuid().ToString("N"));
			m_server = new GameServer().Start();
			NetworkManager.ServerUrl = m_server.Url;
		}

		public void Dispose()
		{
			m_server.Dispose();
			FileUtil.Delete(EngineHost.DataRoot);
			EngineHost.DataRoot = m_oldDataRoot;
		}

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

		/// <summary>Runs frames until done() holds (network replies arrive on other threads).</summary>
		static void RunUntil(Func<bool> done)
		{
			var watch = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
				EngineHost.RunFrame(1f / 60f);
				System.Threading.Thread.Sleep(2);
			}
		}

		/// <summary>Calls the request with its two callbacks and runs frames until one of them ran; true on success.</summary>
		static bool Call(Action<Action, Action> request)
		{
			bool? result = null;
			request(() => result = true, () => result = false);
			RunUntil(() => result.HasValue);
			return result.Value;
		}

		[Fact]
		public void ResponsesFillMasterAndUserData()
		{
			var mdm = MasterDataManager.Instance;
			mdm.ResponseDramaList(L(Drama(1, "p1")));
			ArchivedManifestResponse.Unpack(M("020007", L(M("drama_id", 1, "url", "u", "hash", "h", "key", "k", "serial", 3), M("drama_id", 9, "url", "gone"))));
			var d1 = mdm.GetDramaMasterData("p1");
			Assert.Equal("k", d1.ManifestList.Single().encryption_key);
			Assert.Equal("http://x/banner1", d1.GetUrl(ImageType.banner));
			Assert.Equal(100, mdm.GetEpisodeMasterData(100).EpisodeId);

			Assert.Equal("T2", ProductPageResponse.Unpack(M("020001", Drama(2, "p2"), "other", 1)).drama.Title);
			Assert.Null(ProductPageResponse.Unpack(M("x", 1)).drama);
			Assert.Equal("n", DramaResourceResponse.Unpack(M("020002", L(M("name", "n", "url", "u")))).resources.Single().Name);
			var search = DramaSearchResponse.Unpack(M("020005", L(L(M("drama_id", 4, "title", "S", "new_flg", 1, "package_name", "p4")))));
			Assert.Equal(new[] { 4 }, search.DramaList.Select(d => d.DramaId));

			var shop = ShopProductResponse.Unpack(M("060001", L(L(1, 2, "t", "d", "sku", "$1"), L(2, 1, "t", "d", "sku2", "$2", 10, 5, true)),
				"060002", L(L(7, 3, "x", "y", 10, 50))));
			Assert.Equal(new[] { false, true }, shop.ProductList.Select(p => p.DealFlg));
			Assert.Equal(3, shop.ExchangeProductList.Single().AssetGroupId);

			LocalProductsResponse.Unpack(M("080001", L(L(5, "key", 1, 1, 0, 0, 2, 3, 42))));
			Assert.Equal(42, UserDataManager.Instance.LocalProducts[5]);
			Assert.Equal(2, mdm.LocalProducts[5].Rubies);

			Assert.Equal("https://s", StoreUrlResponse.Unpack(M("010003", M("url", "https://s", "x", "y"))).url);
			Assert.Equal("", StoreUrlResponse.Unpack(M("999999", 1)).url);

			UserStatusResponse.Unpack(M("050001", M("language_id", 2, "ruby", 3, "ticket", 4, "point", 5, "identifier", "me")));
			var status = UserDataManager.Instance.UserStatus;
			Assert.Equal((2, 3, 4, 5, "me"), (status.LanguageId, status.Ruby, status.TicketNum, status.Point, status.identifier));
			UserStoryEndResponse.Unpack(M("050017", M("point", 30)));
			Assert.Equal(30, UserDataManager.Instance.EpisodeBonus["point"]);

			Assert.Equal(new[] { "1", "2" }, AndroidPurchaseResponse.Unpack(M("060006", L("1", "2"))));
			Assert.Equal(new[] { "3" }, IosPurchaseResponse.Unpack(M("060005", L("3"), "060006", L("9"))));
			Assert.NotNull(DummyPurchaseResponse.Unpack(M("060003", true)));
			UserStoryResetResponse.Unpack(M("050005", true));
			UserStorySaveResponse.Unpack(M("050004", true));

			var lang = LanguageMasterData.Unpack(M("id", 2, "title", "Ja", "version", "3", "iso", "ja", "ID", 9));
			Assert.Equal((2, "Ja", "3", "ja"), (lang.LanguageId, lang.Title, lang.Version, lang.isoName));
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
			Assert.Null(DramaResourceResponse.Unpack(M("x", 1)).resources);
		}

		[Fact]
		public void LoginLanguageAndTextRequestsReachTheServer()
		{
			var api = ApiManager.Instance;
			Assert.True(Call((ok, err) => api.RequestLanguageList(ok, err)));
			Assert.Equal(new[] { 1, 2 }, MasterDataManager.Instance.LanguageList.Select(l => l.LanguageId));

			Assert.True(Call((ok, err) => api.RequestUserStatus(ok, err)));
			Assert.Equal(0, UserDataManager.Instance.UserStatus.LanguageId);
			Assert.False(Call((ok, err) => api.RequestLanguageSelect(99, ok, err)));
			Assert.True(Call((ok, err) => api.RequestLanguageSelect(2, ok, err)));
			Assert.Equal(2, UserDataManager.Instance.UserStatus.LanguageId);

			Assert.False(MasterDataManager.Instance.LoadLocalI18n(2));
			Assert.True(Call((ok, err) => api.RequestI18nMaster(2, ok, err)));
			Assert.Equal("言語", MasterDataManager.Instance.I18N("SETTING_LANGUAGE"));
			Assert.Equal("NO_SUCH_KEY", MasterDataManager.Instance.I18N("NO_SUCH_KEY"));

			// The local cache: read back by a fresh manager, refused once the language's version changes.
			UnityEngine.Object.DestroyImmediate(MasterDataManager.Instance.gameObject);
			Assert.Equal("SETTING_LANGUAGE", MasterDataManager.Instance.I18N("SETTING_LANGUAGE"));
			Assert.True(Call((ok, err) => api.RequestLanguageList(ok, err)));
			Assert.True(MasterDataManager.Instance.LoadLocalI18n(2));
			Assert.Equal("言語", MasterDataManager.Instance.I18N("SETTING_LANGUAGE"));
			MasterDataManager.Instance.LanguageList.Single(l => l.LanguageId == 2).Version = "2";
			Assert.False(MasterDataManager.Instance.LoadLocalI18n(2));
		}

		[Fact]
		public void ShopSearchAndDebugRequestsReachTheServer()
		{
			var api = ApiManager.Instance;
			Assert.True(Call((ok, err) => api.RequestShopProduct(ok, err)));
			var shop = MasterDataManager.Instance.ShopProductResponseData;
			Assert.Equal(3, shop.ProductList.Count);
			Assert.Equal(3, shop.ExchangeProductList.Count);

			Assert.True(Call((ok, err) => api.RequestDramaSearch("harbor", ok, err)));
			Assert.Equal(new[] { 2 }, MasterDataManager.Instance.DramaSearchResponseData.DramaList.Select(d => d.DramaId));

			Assert.True(Call((ok, err) => api.RequestDebugAssetGrant(UserAsset.UserAssetType.RUBY, 7, ok, err)));
			Assert.True(Call((ok, err) => api.RequestDebugAssetGrant(UserAsset.UserAssetType.POINT, 1, ok, err)));
			var status = UserDataManager.Instance.UserStatus;
			Assert.Equal((12, 101), (status.Ruby, status.Point));
			Assert.True(Call((ok, err) => api.RequestDebugAssetInit(ok, err)));
			Assert.Equal(5, UserDataManager.Instance.UserStatus.Ruby);

			Assert.True(Call((ok, err) => api.RequestLanguageSelect(1, ok, err)));
			Assert.True(Call((ok, err) => api.RequestDebugInit(ok, err)));
			Assert.True(Call((ok, err) => api.RequestUserStatus(ok, err)));
			Assert.Equal(0, UserDataManager.Instance.UserStatus.LanguageId);

			Assert.True(Call((ok, err) => NetworkManager.Instance.OauthRequest(ok, err)));
			Assert.False(string.IsNullOrEmpty(NetworkManager.Instance.AccessToken));
		}

		[Fact]
		public void FailedCallRunsTheErrorCallback()
		{
			m_server.Dispose();
			Assert.False(Call((ok, err) => ApiManager.Instance.RequestUserStatus(ok, err)));
			Assert.Null(UserDataManager.Instance.UserStatus);
		}
	}
}
