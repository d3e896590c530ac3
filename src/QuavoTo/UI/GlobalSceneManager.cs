using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuavoTo
{
    /// <summary>Scene changes and the overlays shown across scenes.</summary>
    public static class GlobalSceneManager
    {
        public const string LOGIN_SCENE = "Login";
        public const string MAIN_SCENE = "Main";
        public const string GAME_SCENE = "Game";

        /// <summary>Goes to the game scene (unless it is the current one), then calls onLoaded.</summary>
        public static void LoadGameScene(Action onLoaded)
        {
            if (SceneManager.GetActiveScene().name == GAME_SCENE)
            {
                if (onLoaded != null)
                    onLoaded();
                return;
            }
            Action<Scene, LoadSceneMode> handler = null;
            handler = (scene, mode) =>
            {
                SceneManager.sceneLoaded -= handler;
                if (onLoaded != null)
                    onLoaded();
            };
            SceneManager.sceneLoaded += handler;
            SceneManager.LoadScene(GAME_SCENE);
        }

        public static void ReloadLoginScene()
        {
            SceneManager.LoadScene(LOGIN_SCENE);
        }

        /// <summary>The loading overlay over the game UI; Hide closes it.</summary>
        public static GNUIBase ShowLoading(bool hideOtherModals = true)
        {
            return GameUIManager.ShowModal<GNUIBase>(ModalName.MODAL_LOADING, null, null, !hideOtherModals);
        }
    }
}
