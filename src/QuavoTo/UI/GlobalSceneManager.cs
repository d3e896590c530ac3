using System;
using System.Collections.Generic;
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

        /// <summary>
        /// The tutorial: the code holds no tutorial screen, so it is the prologue of the first recommended drama
        /// (DramaMasterData.PrologueEpisodeId), played in the game scene; at its end the app goes on to the main scene.
        /// </summary>
        public static void LoadTutorialScene()
        {
            RecommendDramaData recommend = MasterDataManager.Instance.RecommendDramaList[0];
            DramaMasterData drama = MasterDataManager.Instance.GetDramaMasterData(recommend.DramaId);
            GameManager.Instance.RequestGameStart(drama.DramaId, drama.PrologueEpisodeId, 1);
        }

        public static void ReloadLoginScene()
        {
            SceneManager.LoadScene(LOGIN_SCENE);
        }

        /// <summary>The overlays a scene's own window shows (the login window); the others go to GameUIManager.</summary>
        public interface IModalInterface
        {
            void ShowConfirmModal(string message, Action cbOk, bool hideOtherModals = true);
            void ShowShop(IDictionary<string, object> param);
            GNUIBase ShowLoading(bool hideOtherModals = true);
            void HideLoading(Action onHide = null);
        }

        /// <summary>Whether the back key may close the open modals: FALSE while a modal forbids it.</summary>
        public enum HidingModalsOverride { DISABLED, FALSE }

        public static HidingModalsOverride overrideBackHidingModals = HidingModalsOverride.DISABLED;

        private static IModalInterface s_modalInterface;
        private static GNUIBase s_loading;

        public static void RegisterModalInterface(IModalInterface modalInterface)
        {
            s_modalInterface = modalInterface;
        }

        /// <summary>The registered window while it lives (it goes with its scene).</summary>
        private static IModalInterface Registered
        {
            get { return s_modalInterface as UnityEngine.Object != null ? s_modalInterface : null; }
        }

        public static void ShowConfirmModal(string message, Action cbOk, bool hideOtherModals = true)
        {
            if (Registered != null)
            {
                Registered.ShowConfirmModal(message, cbOk, hideOtherModals);
                return;
            }
            var data = new Dictionary<string, object> { { "message", message }, { "cbOk", cbOk } };
            GameUIManager.ShowModal<ModalConfirm>(ModalName.MODAL_CONFIRM, data, null, !hideOtherModals);
        }

        public static void ShowShop(IDictionary<string, object> param)
        {
            if (Registered != null)
            {
                Registered.ShowShop(param);
                return;
            }
            GameUIManager.ShowModal<GNUIModal>(ModalName.MODAL_SHOP, param, null, true);
        }

        /// <summary>The loading overlay; Hide (or HideLoading) closes it.</summary>
        public static GNUIBase ShowLoading(bool hideOtherModals = true)
        {
            if (Registered != null)
            {
                return Registered.ShowLoading(hideOtherModals);
            }
            // The overlay goes over the open modals, which stay as they are (the login window keeps them too).
            s_loading = GameUIManager.ShowModal<GNUIBase>(ModalName.MODAL_LOADING, null, null, true);
            return s_loading;
        }

        public static void HideLoading(Action onHide = null)
        {
            if (Registered != null)
            {
                Registered.HideLoading(onHide);
            }
            else if (s_loading != null && s_loading.gameObject.activeSelf)
            {
                s_loading.Hide(onHide);
            }
            else if (onHide != null)
            {
                onHide();
            }
        }
    }
}
