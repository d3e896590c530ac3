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

    /// <summary>The in-game settings modal the in-game HUD opens.</summary>
    public class InGameSettingsModal : GNUIModal
    {
        public static void Show()
        {
            GameUIManager.ShowModal(ModalName.MODAL_IN_GAME_SETTINGS);
        }
    }
}

// Named only in the in-game UI files' usings.
namespace Handlebars
{
}
