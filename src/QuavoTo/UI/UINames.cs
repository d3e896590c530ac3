namespace QuavoTo
{
    /// <summary>Resources paths of the in-game UI views.</summary>
    public static class ENGINE_V1_COMPONENT
    {
        public const string GAME_UI = "Prefabs/EngineV1/GameUI";
        public const string GAME_TEXT_UI = "Prefabs/EngineV1/GameTextUI";
        public const string FADE_SCREEN_UI = "Prefabs/EngineV1/FadeScreenUI";
        public const string GAME_QUESTION_UI = "Prefabs/EngineV1/GameQuestionUI";
        public const string GAME_CHOICE_ITEM = "Prefabs/EngineV1/GameChoiceItem";
        public const string GAME_SETTING_UI = "Prefabs/EngineV1/GameSettingUI";
        public const string SPLASH_SCREEN = "Prefabs/SplashScreen";
        public const string INDIVIDUAL_MAIN_MENU = "Prefabs/IndividualMainMenu";
        public const string SHOP_HEADER = "Prefabs/Headers/ShopHeader";
        public const string SHOP_HEADER_RUBY_ITEM = "Prefabs/Headers/HeaderRubyItem";
        public const string SHOP_HEADER_TICKET_ITEM = "Prefabs/Headers/HeaderTicketItem";
    }

    /// <summary>Resources paths of the modal views.</summary>
    public static class ModalName
    {
        public const string MODAL_CONFIRM = "Prefabs/Modals/ModalConfirm";
        public const string MODAL_INPUT = "Prefabs/Modals/ModalInput";
        public const string MODAL_LOADING = "Prefabs/Modals/ModalLoading";
        public const string MODAL_SHOP = "Prefabs/Modals/ModalShop";
        public const string MODAL_CHAPTER_LIST = "Prefabs/Modals/ModalChapterList";
        public const string MODAL_GAME_STORY = "Prefabs/Modals/ModalGameStory";
        public const string MODAL_IN_GAME_SETTINGS = "Prefabs/Modals/InGameSettingsModal";
    }
}
