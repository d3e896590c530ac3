/*
 * Handles the in-game HUD. Its buttons call GameManager and GameUIManager to open menus, end the
 * game, or switch auto and fast-forward play, and Tap and Next drive its Animator through
 * triggers. Init hides the HUD and subscribes to the drama acceleration events. While skipping,
 * these hide every button not named like the fast-forward toggle, and they restore the buttons
 * when skipping stops. The visible property keeps a flag and the GameObject's active state
 * together.
 */
using Debug = UnityEngine.Debug;
using QuavoToPlay;
using UnityEngine;
using UnityEngine.UI;
using Handlebars;

namespace QuavoTo
{
	/**
	 * The game UI is the in-game view HUD, show the current story according to clicks
	 */
    public class GameUI : GNUIGameComponent
    {
        private Animator animator;
        /// <summary>
        /// The Animator is fetched through GetComponentCache with the animator field; Tap and Next
        /// return early when none is found.
        /// </summary>
        private Animator Animator
        {
            get
            {
                return gameObject.GetComponentCache(ref animator);
            }
        }

        public override void Init()
        {
            visible = false;
            base.Init();
            GameUIManager.Instance.OnDramaAccelerateStops.AddListener(()=>
            {
                ToggleByAutoMode(false);
            });
            GameUIManager.Instance.OnDramaAccelerate.AddListener(()=>
            {
                ToggleByAutoMode(true);
            });
        }

        private const string TOG_FAST_FWD = "TogOnAutoMode";
        public void ToggleByAutoMode(bool skippingNow)
        {
            // Only a Toggle named TogOnAutoMode is used; if there is none, skipping leaves the
            // buttons as they are.
            Toggle toggle = GetElement<Toggle>(TOG_FAST_FWD);
            if (skippingNow)
            {
                if (toggle)
                {
                    // While skipping, a button stays active only if its name equals the toggle's
                    // name; every other button is hidden.
                    GetElements<Button>().ForEach(B => B.gameObject.SetActive(toggle && B.name != toggle.name ? false : true));
                }
            }
            else
            {
                // When skipping stops, the toggle is unchecked and every button is shown again.
                if(toggle)
                    toggle.isOn = false;
                GetElements<Button>().ForEach(B => B.gameObject.SetActive(true));
            }
        }
        
        private bool _visible;
        public bool visible
        {
            get { return _visible; }
            set
            {
                // The flag and the active state are set together, so reading visible matches
                // whether the HUD is active.
                _visible = value;
                gameObject.SetActive(value);
            }
        }

        #region Input Events

        /**
         * Send a click onto the confirm button (UI)
         */
        public void Tap()
        {
            if (Animator == null)
                return;

            // Setting one trigger and resetting the other leaves only the latest input pending in
            // the Animator; Next does the reverse.
            Animator.SetTrigger("tap");
            Animator.ResetTrigger("next");
        }

        /**
         * Send a click onto the back button or context box (skip animations)
         */
        public void Next()
        {
            if (Animator == null)
                return;

            Animator.ResetTrigger("tap");
            Animator.SetTrigger("next");
        }

        /**
         * Show in-game menu.
         */
        public void OnMenu()
        {
            GameUIManager.ShowModal(ENGINE_V1_COMPONENT.GAME_SETTING_UI);
            Tap();
        }

        public void OnHome()
        {
            GameManager.Instance.EndGame();
        }

        public void OnStory()
        {
            ModalGameStory.Show();
        }

        public void OnFastFoward(bool active)
        {
            // Fast-forward uses Auto while the auto-mode toggle uses AutoNormal; turning either
            // off calls the same AutoStop.
            if (active) GameManager.Instance.Auto();
            else GameManager.Instance.AutoStop();
        }

        public void OnAutoMode(bool active)
        {
            if (active) GameManager.Instance.AutoNormal();
            else GameManager.Instance.AutoStop();
        }
        #endregion

        public void OnInGameMenu()
        {
            InGameSettingsModal.Show();
        }
    }
}
