using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using QuavoTo.V1;

namespace QuavoTo
{
    /// <summary>
    /// The in-game UI: it loads the text box, the HUD, the fade screen and the question UI under its own object, shows
    /// what the scene state says, and keeps the stack of open modals.
    /// </summary>
    public class GameUIManager : SingletonMonoBehaviour<GameUIManager>
    {
        public GameTextUI GameText { get; private set; }
        public FadeScreenUI FadeScreen { get; private set; }
        /// <summary>Debug info layer, shown by the SHOW DEBUG INFO setting.</summary>
        public RectTransform InGameDebugUI { get; private set; }

        /// <summary>Fast-forward starts and stops; whoever starts or stops it calls these.</summary>
        public UnityEvent OnDramaAccelerate = new UnityEvent();
        public UnityEvent OnDramaAccelerateStops = new UnityEvent();

        private Transform m_root;
        private GameUI m_gameUI;
        private GameObject m_question;
        private Transform m_modalLayer;
        private readonly List<GNUIBase> m_modals = new List<GNUIBase>();
        private readonly Dictionary<string, GNUIBase> m_modalViews = new Dictionary<string, GNUIBase>();
        private bool m_closingAll;

        private bool m_paused;
        private bool m_textBoxHidden = true;
        private bool m_uiHidden;

        void Awake()
        {
            GNUIManager.InitBaseCourutine(this);
            LoadComponents(false);
        }

        /// <summary>Loads the components again for the editor preview, which has no HUD.</summary>
        public void LoadComponentsEditor()
        {
            LoadComponents(true);
        }

        private void LoadComponents(bool editor)
        {
            bool active = m_root == null || m_root.gameObject.activeSelf;
            if (m_root != null)
            {
                DestroyImmediate(m_root.gameObject);
            }
            m_modals.Clear();
            m_modalViews.Clear();

            m_root = transform.AddChildGameObjectComponent<RectTransform>("Root");
            m_root.gameObject.SetActive(active);
            GameText = (GameTextUI)GNUIManager.LoadUIBase(ENGINE_V1_COMPONENT.GAME_TEXT_UI, m_root);
            m_gameUI = editor ? null : (GameUI)GNUIManager.LoadUIBase(ENGINE_V1_COMPONENT.GAME_UI, m_root);
            m_question = PrefabManager.LoadPrefab(ENGINE_V1_COMPONENT.GAME_QUESTION_UI, m_root);
            m_question.SetActive(false);
            FadeScreen = (FadeScreenUI)GNUIManager.LoadUIBase(ENGINE_V1_COMPONENT.FADE_SCREEN_UI, m_root);
            InGameDebugUI = m_root.AddChildGameObjectComponent<RectTransform>("InGameDebugUI");
            InGameDebugUI.gameObject.SetActive(false);
            m_modalLayer = m_root.AddChildGameObjectComponent<RectTransform>("Modals");
            Refresh();
        }

        #region Text box and HUD

        /// <summary>While paused, the text box and the HUD are hidden so the scene shows.</summary>
        public bool Paused
        {
            get { return m_paused; }
            set { m_paused = value; Refresh(); }
        }

        public bool TextBoxHidden
        {
            get { return m_textBoxHidden; }
            set { m_textBoxHidden = value; Refresh(); }
        }

        public bool UIHidden
        {
            get { return m_uiHidden; }
            set { m_uiHidden = value; Refresh(); }
        }

        /// <summary>The HUD shows with the text box.</summary>
        private void Refresh()
        {
            bool shown = !m_textBoxHidden && !m_uiHidden && !m_paused;
            GameText.gameObject.SetActive(shown);
            if (m_gameUI != null && m_gameUI.visible != shown)
            {
                m_gameUI.visible = shown;
            }
        }

        public void ChangeText(string text, bool animated)
        {
            GameText.SetContext(text, animated);
        }

        public void ChangeSpeakerText(string name)
        {
            GameText.SetSpeakerName(name);
        }

        public void RestartTextAnimation()
        {
            GameText.RestartAnimation();
        }

        public void Clear()
        {
            ChangeSpeakerText(string.Empty);
            ChangeText(string.Empty, false);
            m_question.SetActive(false);
        }

        public void Activate(bool active)
        {
            m_root.gameObject.SetActive(active);
        }

        #endregion

        /// <summary>
        /// Shows one button a choice; a click closes the question and goes on with the first command of that choice.
        /// </summary>
        public void OpenQuestion(ChoiceStartCommand choiceStart)
        {
            Transform choices = m_question.transform.Find("Choices");
            choices.DestroyChildren();
            int index = 0;
            foreach (ChoiceCommand choice in choiceStart.choices)
            {
                int firstCommand = choice.Id + 1;
                GameObject item = PrefabManager.LoadPrefab(ENGINE_V1_COMPONENT.GAME_CHOICE_ITEM, choices);
                item.name = "Choice" + (++index);
                item.GetComponentInChildren<Text>(true).text = GameManager.ReplacePlayerName(choice.Text);
                item.GetComponent<Button>().onClick.AddListener(() =>
                {
                    m_question.SetActive(false);
                    UserDataManager.Instance.UserLocal.IsChoiced = true;
                    GameManager.Instance.JumpCommand(firstCommand);
                });
            }
            m_question.SetActive(true);
        }

        public void OpenPopupConfirm(string title, string content, Action onClose)
        {
            var data = new Dictionary<string, object> { { "title", title }, { "message", content } };
            ShowModal<ModalConfirm>(ModalName.MODAL_CONFIRM, data, onClose, true);
        }

        #region Modals

        public static GNUIBase ShowModal(string name)
        {
            return ShowModal<GNUIBase>(name);
        }

        /// <summary>
        /// Opens the modal view at that path on top of the others, or alone unless keepOthers: an open one gets the
        /// new data, a closed one is destroyed and loaded afresh. onHide runs when it closes; the modal under it then
        /// gets Resume.
        /// </summary>
        public static T ShowModal<T>(string name, IDictionary<string, object> data = null, Action onHide = null, bool keepOthers = false) where T : GNUIBase
        {
            GameUIManager self = Instance;
            if (!keepOthers)
            {
                CloseAllModals();
            }
            GNUIBase modal;
            if (self.m_modalViews.TryGetValue(name, out modal) && modal != null)
            {
                self.m_modals.Remove(modal);
                modal.gameObject.SetActive(true);
                modal.transform.SetAsLastSibling();
                GNUIManager.InitialiseUI(modal, data);
            }
            else
            {
                modal = GNUIManager.LoadUIBase(name, self.m_modalLayer, data);
                if (modal == null)
                {
                    return null;
                }
                self.m_modalViews[name] = modal;
            }
            self.m_modals.Add(modal);
            modal.onHidden = () =>
            {
                bool wasTop = self.m_modals.LastOrDefault() == modal;
                self.m_modals.Remove(modal);
                self.m_modalViews.Remove(name);
                Destroy(modal.gameObject);
                if (onHide != null)
                {
                    onHide();
                }
                if (wasTop && !self.m_closingAll && self.m_modals.Count > 0)
                {
                    self.m_modals[self.m_modals.Count - 1].Resume();
                }
            };
            return modal as T;
        }

        public static void CloseAllModals()
        {
            GameUIManager self = Instance;
            self.m_closingAll = true;
            foreach (GNUIBase modal in self.m_modals.ToArray().Reverse())
            {
                if (modal != null)
                {
                    modal.Hide();
                }
            }
            self.m_modals.Clear();
            self.m_closingAll = false;
        }

        /// <summary>Asks for the player's name (cancelable or not) and waits until the input closes.</summary>
        public static IEnumerator OpenInputNickName(bool cancelable)
        {
            var data = new Dictionary<string, object>
            {
                { "cbOk", new Action<string>(name => GameManager.Instance.PlayerName = name.Trim()) },
                { "validateFunc", new Func<string, bool>(name => name.Trim().Length > 0) },
                { "cancelable", cancelable },
            };
            return OpenInput(data);
        }

        /// <summary>Asks for a command id and jumps there.</summary>
        public static IEnumerator OpenInputJumpCommand()
        {
            var data = new Dictionary<string, object>
            {
                { "cbOk", new Action<string>(id => GameManager.Instance.JumpCommand(int.Parse(id))) },
                { "validateFunc", new Func<string, bool>(id => { int value; return int.TryParse(id, out value) && value > 0; }) },
            };
            return OpenInput(data);
        }

        /// <summary>Shows the text input modal with that data and waits until it closes.</summary>
        internal static IEnumerator OpenInput(IDictionary<string, object> data)
        {
            bool closed = false;
            if (ShowModal<ModalInput>(ModalName.MODAL_INPUT, data, () => closed = true, true) == null)
            {
                yield break;
            }
            while (!closed)
            {
                yield return null;
            }
        }

        #endregion
    }
}
