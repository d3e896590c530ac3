/*
 * Opens the shop modal through GlobalSceneManager.ShowShop against a GameServer started for each
 * test, then checks its rows, balances, tabs, purchases, offer wall and the shared shop header.
 * The constructor fetches the user status before each test, because the counters and purchase
 * checks compare against the server's balances; Dispose stops the server. Clicks flip a Toggle if
 * the object has one and otherwise invoke its Button, then run one frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuavoTo.Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuavoTo.Tests
{
	public class ShopTests : IDisposable
	{
		const string Shop = "GameUIManager/Root/Modals/ModalShop/";
		/// <summary>
		/// The field initializer runs before the constructor body, so the server is already up when
		/// its Url is assigned.
		/// </summary>
		readonly GameServer m_server = new GameServer().Start();

		public ShopTests()
		{
			EngineHost.Reset();
			EngineHost.ResourceRoot = TestFiles.SourceResources();
			NetworkManager.ServerUrl = m_server.Url;
			// ParentTree is static, so containers recorded by earlier tests are cleared first.
			ShopHeader.ParentTree.Clear();
			ApiManager.Instance.RequestUserStatus(null, null);
			TestFiles.RunUntil(() => UserDataManager.Instance.UserStatus != null);
		}

		public void Dispose() => m_server.Dispose();

		static GameObject Find(string path) => GameObject.Find(path);
		static string TextAt(string path) => Find(path).GetComponent<Text>().text;
		/// <summary>
		/// Reads each Content row's Title text in hierarchy order.
		/// </summary>
		static string[] Rows() => Find(Shop + "Content").transform.Cast<Transform>().Select(r => r.Find("Title").GetComponent<Text>().text).ToArray();

		static void Click(string path)
		{
			var toggle = Find(path).GetComponent<Toggle>();
			// Flipping isOn fires the toggle's change handlers just as a tap would.
			if (toggle != null) toggle.isOn = !toggle.isOn;
			else Find(path).GetComponent<Button>().onClick.Invoke();
			EngineHost.RunFrame(1f / 60f);
		}

		/// <summary>Opens the shop as the main menu does and waits for its rows.</summary>
		static void OpenShop(string tab, Action onActivity = null)
		{
			var data = new Dictionary<string, object> { { "tab", tab } };
			if (onActivity != null) data["onActivity"] = onActivity;
			GlobalSceneManager.ShowShop(data);
			// Rows are only created once the server replies, so this waits for the first one and
			// then runs one more frame.
			TestFiles.RunUntil(() => Find(Shop + "Content").transform.childCount > 0);
			EngineHost.RunFrame(1f / 60f);
		}

		[Fact]
		public void ShopOpensOnItsTabWithBalancesSwitchesTabsAndCloses()
		{
			OpenShop("ruby");
			// The ruby tab lists two products, and the counters show the server's 5 rubies, 3
			// tickets and 100 coins.
			Assert.Equal(new[] { "10 Rubies", "60 Rubies" }, Rows());
			Assert.Equal(("5", "3", "100"), (TextAt(Shop + "rubiesCounter"), TextAt(Shop + "ticketsCounter"), TextAt(Shop + "coinsCounter")));
			var chest = Find(Shop + "Content").transform.GetChild(1);
			// The second row shows its count, its bonus and its price label; the first row has no
			// Bonus child.
			Assert.Equal(("50", "+10", "$4.99"), (chest.Find("Num").GetComponent<Text>().text, chest.Find("Bonus").GetComponent<Text>().text, chest.Find("BtnBuy/Label").GetComponent<Text>().text));
			Assert.Null(Find(Shop + "Content/ShopRubyItem/Bonus"));
			UserDataManager.Instance.UserStatus.Ruby = 7;
			// The counters pick up a status change on the next frame.
			EngineHost.RunFrame(1f / 60f);
			Assert.Equal("7", TextAt(Shop + "rubiesCounter"));

			Click(Shop + "NavTab/ticketsToggle");
			Assert.Equal(new[] { "5 Tickets", "12 Tickets" }, Rows());
			Assert.False(Find(Shop + "NavTab/rubiesToggle").GetComponent<Toggle>().isOn);
			Click(Shop + "NavTab/coinsToggle");
			// The coins tab lists the exchange rows, each priced in coins.
			Assert.Equal(new[] { "1 Ruby", "1 Ticket", "10 Points" }, Rows());
			Assert.Equal("100", TextAt(Shop + "Content/ShopExchangeRubyItem/Price"));

			// While the shop is open, back-hiding of modals is overridden to FALSE; closing it
			// puts DISABLED back.
			Assert.Equal(GlobalSceneManager.HidingModalsOverride.FALSE, GlobalSceneManager.overrideBackHidingModals);
			Click(Shop + "BtnClose");
			Assert.Null(Find(Shop));
			Assert.Equal(GlobalSceneManager.HidingModalsOverride.DISABLED, GlobalSceneManager.overrideBackHidingModals);
			// opened again on the tab it had, it lists that tab's rows anew
			OpenShop("point");
			Assert.Equal(new[] { "1 Ruby", "1 Ticket", "10 Points" }, Rows());
		}

		[Fact]
		public void ShopShownAgainWhileOpenListsItsTabAndAnswersEachClickOnce()
		{
			OpenShop("ruby");
			// The main menu's button under it opens it again, on the tab it shows.
			OpenShop("ruby");
			Assert.Equal(new[] { "10 Rubies", "60 Rubies" }, Rows());
			int shown = 0;
			// Counts log lines that begin with the offer wall message; exactly one per click is
			// expected.
			Application.LogCallback log = (m, st, type) => shown += m.StartsWith("ads: offer wall") ? 1 : 0;
			Application.logMessageReceived += log;
			Click(Shop + "BtnTapjoy");
			Application.logMessageReceived -= log;
			Assert.Equal(1, shown);
		}

		[Fact]
		public void UnpaidPurchaseGrantsNothingAndTellsTheUser()
		{
			bool activity = false;
			OpenShop("ruby", () => activity = true);
			// Without PurchasesPaid the purchase fails: a confirm modal shows the localized
			// failure text and the shop stays open.
			Click(Shop + "Content/ShopRubyItem/BtnBuy");
			Assert.Equal(MasterDataManager.Instance.I18N("PURCHASE_FAILED"), TextAt("GameUIManager/Root/Modals/ModalConfirm/Message"));
			Assert.NotNull(Find(Shop));
			// Zeroing the local balance lets the refetch be seen; the server still reports 5
			// rubies, and onActivity never ran.
			UserDataManager.Instance.UserStatus.Ruby = 0;
			ApiManager.Instance.RequestUserStatus(null, null);
			TestFiles.RunUntil(() => UserDataManager.Instance.UserStatus.Ruby != 0);
			Assert.Equal(5, UserDataManager.Instance.UserStatus.Ruby);
			Assert.False(activity);
		}

		[Fact]
		public void PaidPurchaseSendsTheReceiptFetchesTheStatusAndRunsOnActivity()
		{
			// Marks purchases as paid, so the receipt is sent and granted.
			EngineHost.PurchasesPaid = true;
			bool activity = false;
			OpenShop("ticket", () => activity = true);
			UserDataManager.Instance.UserStatus.TicketNum = 0;
			Click(Shop + "Content/ShopTicketItem/BtnBuy");
			TestFiles.RunUntil(() => activity);
			// Tickets go from 0 to the server's 3 once onActivity has run, and no confirm modal is
			// left.
			Assert.Equal(3, UserDataManager.Instance.UserStatus.TicketNum);
			Assert.Null(Find("GameUIManager/Root/Modals/ModalConfirm"));
		}

		[Fact]
		public void OfferWallFetchesTheStatusAgainAndHidesTheLoading()
		{
			OpenShop("point");
			// Zeroed so the refetch after the offer wall shows up as the server's 100 points.
			UserDataManager.Instance.UserStatus.Point = 0;
			Click(Shop + "BtnTapjoy");
			TestFiles.RunUntil(() => UserDataManager.Instance.UserStatus.Point == 100);
			EngineHost.RunFrame(1f / 60f);
			Assert.Null(Find("GameUIManager/Root/Modals/ModalLoading"));
		}

		[Fact]
		public void ShopHeaderMovesOneHeaderBetweenContainers()
		{
			var menu = new GameObject("Menu").transform;
			var modal = new GameObject("Modal").transform;
			ShopHeader.Show(menu);
			EngineHost.RunFrame(1f / 60f);
			Assert.Equal(("5", "3"), (TextAt("Menu/ShopHeader/ShopHeaderContent/ShopHeaderRubyItem/Num"), TextAt("Menu/ShopHeader/ShopHeaderContent/ShopHeaderTicketItem/Num")));
			// A single header moves between containers: Show under the modal leaves the menu
			// empty, and Close sends it back to the menu.
			ShopHeader.Show(modal);
			Assert.Equal(0, menu.childCount);
			Assert.Same(modal, ShopHeader.Instance.transform.parent);
			ShopHeader.Close();
			Assert.Same(menu, ShopHeader.Instance.transform.parent);
			// A second Close, then Show on the menu, leaves one active header under the menu and
			// none under the modal.
			ShopHeader.Close();
			ShopHeader.Show(menu);
			Assert.Equal((1, 0), (menu.childCount, modal.childCount));
			Assert.True(ShopHeader.Instance.gameObject.activeSelf);
		}
	}
}
