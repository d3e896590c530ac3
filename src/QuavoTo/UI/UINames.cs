/*
 * Constant prefab paths, grouped by kind: ENGINE_V1_COMPONENT holds the in-game views and
 * ModalName the modal views. Callers pass these strings along with a dictionary of settings.
 * StoreScreens passes MODAL_RUBY_PRIZE and MODAL_PRODUCT_SETTING to ShowModal, and UIManager
 * passes MODAL_CONFIRM and MODAL_INPUT.
 */
namespace QuavoTo
{
    /// <summary>Resources paths of the in-game UI views.</summary>
    public static class ENGINE_V1_COMPONENT
    {
        /// <summary>
        /// The in-game views share the "Prefabs/EngineV1/" prefix, so moving that folder means
        /// changing each path here.
        /// </summary>
        public const string GAME_UI = "Prefabs/EngineV1/GameUI";
        public const string GAME_TEXT_UI = "Prefabs/EngineV1/GameTextUI";
        public const string FADE_SCREEN_UI = "Prefabs/EngineV1/FadeScreenUI";
        public const string GAME_QUESTION_UI = "Prefabs/EngineV1/GameQuestionUI";
        public const string GAME_CHOICE_ITEM = "Prefabs/EngineV1/GameChoiceItem";
        public const string GAME_SETTING_UI = "Prefabs/EngineV1/GameSettingUI";
        public const string SHOP_RUBY_ITEM = "Prefabs/EngineV1/ShopRubyItem";
        public const string SHOP_TICKET_ITEM = "Prefabs/EngineV1/ShopTicketItem";
        public const string SHOP_EXCHANGE_RUBY_ITEM = "Prefabs/EngineV1/ShopExchangeRubyItem";
        public const string SHOP_EXCHANGE_TICKET_ITEM = "Prefabs/EngineV1/ShopExchangeTicketItem";
        public const string SHOP_EXCHANGE_COIN_ITEM = "Prefabs/EngineV1/ShopExchangeCoinItem";
        public const string SHOP_HEADER = "Prefabs/EngineV1/ShopHeader";
        public const string SHOP_HEADER_RUBY_ITEM = "Prefabs/EngineV1/ShopHeaderRubyItem";
        public const string SHOP_HEADER_TICKET_ITEM = "Prefabs/EngineV1/ShopHeaderTicketItem";
        /// <summary>
        /// These two paths sit directly under Prefabs, outside the EngineV1 folder, even though
        /// they are grouped with its views.
        /// </summary>
        public const string SPLASH_SCREEN = "Prefabs/SplashScreen";
        public const string INDIVIDUAL_MAIN_MENU = "Prefabs/IndividualMainMenu";
    }

    /// <summary>Resources paths of the modal views.</summary>
    public static class ModalName
    {
        /// <summary>
        /// The callers in this document fill the settings dictionary with keys such as "message",
        /// "cbOk", "cbCancel" and "validateFunc".
        /// </summary>
        public const string MODAL_CONFIRM = "Prefabs/Modals/ModalConfirm";
        public const string MODAL_INPUT = "Prefabs/Modals/ModalInput";
        public const string MODAL_LOADING = "Prefabs/Modals/ModalLoading";
        public const string MODAL_SHOP = "Prefabs/Modals/ModalShop";
        public const string MODAL_CHAPTER_LIST = "Prefabs/Modals/ModalChapterList";
        public const string MODAL_GAME_STORY = "Prefabs/Modals/ModalGameStory";
        public const string MODAL_SETTING = "Prefabs/Modals/ModalSetting";
        public const string MODAL_USER_SETTING = "Prefabs/Modals/ModalUserSetting";
        /// <summary>
        /// This entry points into Prefabs/Windows and names a page, unlike the other modal paths,
        /// which all lie in Prefabs/Modals.
        /// </summary>
        public const string MODAL_LANGUAGE = "Prefabs/Windows/LoginLanguagePage";
        public const string MODAL_DEBUG = "Prefabs/Modals/ModalDebug";
        public const string MODAL_PRODUCT_SETTING = "Prefabs/Modals/ModalProductSetting";
        public const string MODAL_REVIEW = "Prefabs/Modals/ModalReview";
        public const string MODAL_RUBY_PRIZE = "Prefabs/Modals/ModalRubyPrize";
    }
}
