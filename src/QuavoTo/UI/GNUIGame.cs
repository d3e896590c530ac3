using QuavoTo;

namespace QuavoToPlay
{
    /// <summary>A part of the in-game UI.</summary>
    public class GNUIGameComponent : GNUIComponent
    {
    }

    /// <summary>A full-screen layer of the in-game UI.</summary>
    public class GNUIGameWindow : GNUIWindow
    {
    }

    /// <summary>The story modal the in-game HUD opens.</summary>
    public class ModalGameStory : GNUIModal
    {
        public static void Show()
        {
            GameUIManager.ShowModal(ModalName.MODAL_GAME_STORY);
        }
    }

    /// <summary>The in-game settings the in-game HUD opens: the settings box, GameSettingUI.</summary>
    public static class InGameSettingsModal
    {
        public static void Show()
        {
            GameUIManager.ShowModal(ENGINE_V1_COMPONENT.GAME_SETTING_UI);
        }
    }
}

// Named only in the in-game UI files' usings.
namespace Handlebars
{
}
