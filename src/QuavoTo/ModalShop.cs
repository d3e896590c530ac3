/*
 * Runs the shop: three tabs list coin exchanges, ruby packs and ticket packs, and header counters
 * show the user's points, rubies and tickets. Init finds child objects by name, empties the list
 * and rewires the tab, close and offer-wall buttons. ExecuteAfterOneFrame then makes sure product
 * data is loaded, lists the selected tab and applies any tab named in Data. A tab switch empties
 * Content and builds one item per product, passing each item the onActivity callback that
 * refreshes the counters and forwards to the caller's callback. Update keeps the counters current
 * every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace QuavoTo
{
    public class ModalShop : GNUIModal
    {
        private const string CONTENT = "Content";
        [SerializeField] private Transform Content;

        private const string DEAL_WRAP = "DealWrap";
        [SerializeField] private Transform DealWrap;

        /// <summary>
        /// Holds only the direct children of Content, including inactive ones, and is rebuilt from
        /// the hierarchy on every read.
        /// </summary>
        private List<Transform> ItemObjList => Content.GetComponentsInChildren<Transform>(true).Where(c => c.transform.parent == Content).ToList();

        private const string NAV_TAB = "NavTab";
        [SerializeField] private ToggleGroup NavBar;

        private const string TAB_COINS = "coinsToggle";
        private const string TAB_RUBIES = "rubiesToggle";
        private const string TAB_TICKETS = "ticketsToggle";

        private const string COINS_COUNTER = "coinsCounter";
        [SerializeField] private Text CoinsCounter;

        private const string TICKETS_COUNTER = "ticketsCounter";
        [SerializeField] private Text TicketsCounter;

        private const string RUBIES_COUNTER = "rubiesCounter";
        [SerializeField] private Text RubiesCounter;

        private const string BTN_CLOSE = "BtnClose";
        [SerializeField] private Button BtnClose;

        private const string BTN_TAPJOY = "BtnTapjoy";
        /// <summary>
        /// Unlike the other references this one is not serialized, so only Remap sets it.
        /// </summary>
        private Button BtnTapjoy;

        /// <summary>
        /// Built in ExecuteAfterOneFrame and handed to each item that AddItem creates. Items
        /// created before it is set do not get it.
        /// </summary>
        private Action m_OnActivity;

        public override void Init()
        {
            base.Init();

            // While the shop is open, back-button modal hiding is overridden to FALSE. The close
            // button switches it to DISABLED before hiding.
            GlobalSceneManager.overrideBackHidingModals = GlobalSceneManager.HidingModalsOverride.FALSE;


            // Remap runs first because ClearObjects, Refresh and the listeners below all use the
            // references it looks up.
            Remap();
            ClearObjects();
            // Counters are filled here only once user status exists. Until then Update skips them
            // and fills them when the status arrives.
            if (UserDataManager.Instance.UserStatus != null)
            {
                Refresh();
            }

            // Init runs again when the open shop is shown again, so the listeners are replaced,
            // not added to.
            //ページ切り替え時使用
            NavBar.GetToggles().ForEach(T => { T.onValueChanged.RemoveAllListeners(); T.onValueChanged.AddListener((a) => OnTabChange(T)); });

            //×ボタン
            BtnClose.onClick.RemoveAllListeners();
            BtnClose.onClick.AddListener(() =>
            {
                GlobalSceneManager.overrideBackHidingModals = GlobalSceneManager.HidingModalsOverride.DISABLED;
                Hide();
            });

            //Tapjoyボタン　押下処理
            BtnTapjoy.onClick.RemoveAllListeners();
            // After the offer wall closes, user status is requested again before the overlay is
            // hidden. Each failure path hides the overlay too.
            BtnTapjoy.onClick.AddListener(() =>
            {
                GNUIBase loading = GlobalSceneManager.ShowLoading(true);
                AdManager.Instance.RequestOfferWall(() =>
                {
                    ApiManager.Instance.RequestUserStatus(() =>
                    {
                        //別シーンでloadingが既に無くなる可能性があるので存在チェック
                        if (loading != null)
                            loading.Hide();
                    }, () =>
                    {
                        //別シーンでloadingが既に無くなる可能性があるので存在チェック
                        if (loading != null)
                            loading.Hide();
                    });
                }, () =>
                {
                    //別シーンでloadingが既に無くなる可能性があるので存在チェック
                    if (loading != null)
                        loading.Hide();
                });
            });
        }

        public override void Remap()
        {
            // Each reference is looked up by its child name, replacing whatever the inspector had
            // set.
            Content = transform.Child(CONTENT, logOnNull: true);
            DealWrap = transform.Child(DEAL_WRAP, logOnNull: true);
            NavBar = transform.Child<ToggleGroup>(NAV_TAB, logOnNull: true);
            CoinsCounter = transform.Child<Text>(COINS_COUNTER, logOnNull: true);
            TicketsCounter = transform.Child<Text>(TICKETS_COUNTER, logOnNull: true);
            RubiesCounter = transform.Child<Text>(RUBIES_COUNTER, logOnNull: true);
            BtnClose = transform.Child<Button>(BTN_CLOSE, logOnNull: true);
            BtnTapjoy = transform.Child<Button>(BTN_TAPJOY, logOnNull: true);

        }

        /// <summary>
        /// Refreshes the three counters every frame while user status exists, so balances changed
        /// elsewhere appear without an explicit call.
        /// </summary>
        private void Update()
        {
            if (UserDataManager.Instance.UserStatus == null)
            {
                return;
            }

            Refresh();
        }

        public void Refresh()
        {
            CoinsCounter.text = UserDataManager.Instance.UserStatus.Point.ToString();
            RubiesCounter.text = UserDataManager.Instance.UserStatus.Ruby.ToString();
            TicketsCounter.text = UserDataManager.Instance.UserStatus.TicketNum.ToString();
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();

            // Refreshes the counters first, then calls any onActivity action the opener put in
            // Data.
            m_OnActivity = () =>
            {
                Refresh();
                if (Data != null && Data.ContainsKey("onActivity"))
                {
                    ((Action)Data["onActivity"])();
                }
            };

            //商品情報一括リクエスト
            RequestShopProduct(() =>
            {
                // Init emptied Content: the tab already selected, which fires no change below,
                // lists its items again.
                NavBar.GetToggles().Where(t => t.isOn).ForEach(OnTabChange);
                //開くタブの指定があれば上書き
                if (Data != null && Data.ContainsKey("tab"))
                {
                    // Only ruby, ticket and point select a tab. Any other value is logged and
                    // leaves the tab that is already on.
                    string tab = (string)Data["tab"];
                    Debug.Log("DATA_TAB: " + tab);
                    if (string.Equals(tab, "ruby"))
                    {
                        SetTab(TAB_RUBIES);
                    }
                    else if (string.Equals(tab, "ticket"))
                    {
                        SetTab(TAB_TICKETS);
                    }
                    else if (string.Equals(tab, "point"))
                    {
                        SetTab(TAB_COINS);
                    }
                }
            });
        }

        /// <summary>
        /// Turning a toggle on fires its onValueChanged, which reaches OnTabChange and reloads the
        /// list. A name that matches no toggle, or a toggle that is already on, changes nothing.
        /// </summary>
        public void SetTab(string toggleName)
        {

            Debug.Log("Setting tab:" + toggleName);
            var toggle = NavBar.GetToggles().FirstOrDefault(t => t.name == toggleName);
            if (toggle)
            {
                toggle.isOn = true;
            }
        }

        /// <summary>
        /// In a ToggleGroup a switch fires once for the toggle turning off and once for the one
        /// turning on. Returning on the off event means the list is built only once, for the new
        /// tab.
        /// </summary>
        public void OnTabChange(Toggle toggle)
        {
            if (!toggle.isOn)
            {
                return;
            }

            Debug.Log("OnTabChange: " + toggle.name);
            LoadItems(toggle.name);
        }

        /// <summary>
        /// If the purchase manager is not yet initialized, the product list is requested from the
        /// server and OnFinish and OnError are handed to that request. Otherwise OnFinish runs at
        /// once with the data already held.
        /// </summary>
        private void RequestShopProduct(Action OnFinish, Action OnError = null)
        {
            //ストアアイテムがアプリサイド側でリクエスト済みならばスキップ（リストは常に更新しておきたいのでFALSE)
            if (!PurchaseManager.Instance.IsInitialized())
            {
                ApiManager.Instance.RequestShopProduct(OnFinish, OnError);
            }
            else
            {
                OnFinish();
            }

        }

        private void ClearObjects()
        {
            Content.DestroyChildren();
        }

        /// <summary>
        /// The data goes under paramName, which the callers set to the master data type name, so
        /// the item finds it by that key. For example, nameof(ShopProductMasterData) gives the key
        /// ShopProductMasterData.
        /// </summary>
        private void AddItem<T>(string prefab, string paramName, object data) where T : GNUIComponent
        {
            Dictionary<string, object> param = new Dictionary<string, object>();

            param[paramName] = data;

            if (m_OnActivity != null)
            {
                param["onActivity"] = m_OnActivity;
            }

            GNUIManager.LoadUIBase<T>(prefab, Content, param, autoRemap: true);
        }

        private void LoadItems(string TabType)
        {
            // Each load starts from an empty Content, so a tab shows only its own items.
            ClearObjects();

            switch (TabType)
            {
                //ポイントへの両替
                case TAB_COINS:
                    var exchangeProductList = MasterDataManager.Instance.ShopProductResponseData.ExchangeProductList;
                    if (exchangeProductList == null)
                    {
                        // A null list leaves the tab empty after the clear above.
                        Debug.LogWarning("ExchangeProductPointList is null");
                        return;
                    }

                    exchangeProductList.ForEach(p =>
                    {
                        // Each exchange picks its prefab by the group it yields. A group id other
                        // than ruby, ticket or coin adds no item.
                        switch (p.AssetGroupId)
                        {
                            //調達するルビー数
                            case PRODUCT_GROUP_ID.RUBY:
                                AddItem<ExchangeProductItem>(ENGINE_V1_COMPONENT.SHOP_EXCHANGE_RUBY_ITEM, nameof(ExchangeProductMasterData), p);
                                break;
                            //調達するチケット数
                            case PRODUCT_GROUP_ID.TICKET:
                                AddItem<ExchangeProductItem>(ENGINE_V1_COMPONENT.SHOP_EXCHANGE_TICKET_ITEM, nameof(ExchangeProductMasterData), p);
                                break;
                            //調達するコイン数
                            case PRODUCT_GROUP_ID.COIN:
                                AddItem<ExchangeProductItem>(ENGINE_V1_COMPONENT.SHOP_EXCHANGE_COIN_ITEM, nameof(ExchangeProductMasterData), p);
                                break;

                        }

                    });
                    break;
                //ルビー/チケット購入
                case TAB_TICKETS:
                // Both purchase tabs read the same product list and differ only in the group they
                // filter by.
                case TAB_RUBIES:
                    var productList = MasterDataManager.Instance.ShopProductResponseData.ProductList;
                    if (productList == null)
                    {
                        Debug.LogWarning("ProductOthersList is null");
                        return;
                    }

                    switch (TabType)
                    {
                        //チケットのみ抽出
                        case TAB_TICKETS:
                            productList = productList.Where(p => p.AssetGroupId == PRODUCT_GROUP_ID.TICKET).ToList();
                            break;
                        //ルビーのみ抽出
                        case TAB_RUBIES:
                            productList = productList.Where(p => p.AssetGroupId == PRODUCT_GROUP_ID.RUBY).ToList();
                            break;
                    }

                    // A product is shown only when the purchase manager returns a store product
                    // for its Sku, so server products the store does not return are left out.
                    productList.ForEach(p =>
                    {
                        //StoreのProduct情報取得
                        Product storeProduct = PurchaseManager.Instance.GetProduct(p.Sku);
                        //Storeの商品情報があれば表示
                        if (storeProduct != null)
                        {
                            switch (p.AssetGroupId)
                            {
                                //購入するルビー数
                                case PRODUCT_GROUP_ID.RUBY:
                                    AddItem<ShopProductItem>(ENGINE_V1_COMPONENT.SHOP_RUBY_ITEM, nameof(ShopProductMasterData), p);
                                    break;
                                //購入するチケット数
                                case PRODUCT_GROUP_ID.TICKET:
                                    AddItem<ShopProductItem>(ENGINE_V1_COMPONENT.SHOP_TICKET_ITEM, nameof(ShopProductMasterData), p);
                                    break;
                            }
                        }
                    });
                    break;


            }
        }
    }
}
