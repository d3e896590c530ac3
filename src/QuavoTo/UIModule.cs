/*
 * Drives the message window and screen effects from script commands. ApplyCommandToState records
 * speaker, text and visibility in the permanent state, and one-shot popup, fade, flash, quake and
 * text-restart requests in the immediate state. ApplyState pushes permanent fields to
 * GameUIManager only when they differ from the applied copy, then fires each immediate request
 * that is set. An open popup sets a busy flag that IsReady reports until the popup callback or
 * Force clears it. Speaker names pass through nicknames read lazily from the canvas XML resource.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;
using UnityEngine.SceneManagement;
using QuavoTo.V1;

namespace QuavoTo {
    public class UIModule : ModuleBase<UIModule> {
        internal class PermanentState : SceneStateManager.StatePrototype {
            public string speakerName;      // type:string
            public string text;     // type:string
            /// <summary>
            /// Starts hidden; the content command sets it to false.
            /// </summary>
            public bool textHidden = true;
            public bool uiHidden;
            public string GetName() {
                return "ui";
            }
        }

        internal class ImmediateState : SceneStateManager.StatePrototype {
            public bool restartTextAnimation;
            public PopupEvent popup;
            /// <summary>
            /// Nullable, so that no fade request is distinct from a fade in or a fade out.
            /// </summary>
            public FadeScreenUI.FADE_TYPE? fade;
            public bool flash;
            public QuakeEvent quake;

            public string GetName() {
                return "ui";
            }

            /// <summary>
            /// The defaults give a horizontal quake with duration and strength 0.3, used when the
            /// quake command has fewer than three arguments.
            /// </summary>
            public class QuakeEvent {
                public CameraManager.QUAKE_TYPE type;
                public float duration;
                public float strength;

                public QuakeEvent() {
                    type = CameraManager.QUAKE_TYPE.HORIZONTAL;
                    duration = strength = 0.3f;
                }
            }

            public class PopupEvent {
                public string title;
                public string content;
            }
        }

        /// <summary>
        /// Maps speaker name to nickname; null means not loaded yet, and Init resets it so the
        /// resource is read again on the next speaker change.
        /// </summary>
        Dictionary<string, string> m_legacyNicknames;
        /// <summary>
        /// True while a popup is open, and IsReady returns false during that time.
        /// </summary>
        bool m_busyMsgBox;

        // CommandResponder
        override public bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state, CommandEngine engine) {
            switch (name) {
            case "content":
                // Argument 0 is the speaker and argument 1 the text; new content also queues a
                // restart of the text animation.
                state.Permanent<PermanentState>().speakerName = args[0];
                state.Permanent<PermanentState>().text = args[1];
                state.Permanent<PermanentState>().textHidden = false;
                state.Immediate<ImmediateState>().restartTextAnimation = true;
                break;
            case "hide_text":
                // No argument hides, and an argument that is not true or false counts as false,
                // which shows the text. So hide_text alone hides, hide_text false shows, and
                // hide_text yes also shows.
                state.Permanent<PermanentState>().textHidden = args.Count > 0 ? ParseBool(args[0], false) : true;
                break;
            case "hide_ui":
                state.Permanent<PermanentState>().uiHidden = args.Count > 0 ? ParseBool(args[0], false) : true;
                break;
            case "popup": {
                    // Positional arguments fill title and then content, or key:value pairs name
                    // them; a field with no entry stays null.
                    var ex = NamedArgs(args, 0, "title", "content");

                    ImmediateState.PopupEvent popup = new ImmediateState.PopupEvent();
                    ex.TryGetValue("title", out popup.title);
                    ex.TryGetValue("content", out popup.content);

                    state.Immediate<ImmediateState>().popup = popup;

                    // Requests an apply pass, so ApplyState picks up the popup.
                    SceneStateManager.RequestApply();
                }
                break;
            case "flash":
                state.Immediate<ImmediateState>().flash = true;
                break;
            case "fadein":
                state.Immediate<ImmediateState>().fade = FadeScreenUI.FADE_TYPE.IN;
                break;
            case "fadeout":
                state.Immediate<ImmediateState>().fade = FadeScreenUI.FADE_TYPE.OUT;
                break;
            case "quake":
                var quakeevent = new ImmediateState.QuakeEvent();

                // Needs all three of duration, type and strength; with fewer, the defaults remain.
                // Any type text containing a lowercase v, such as vertical, selects PORTRAIT.
                if (args.Count > 2) 
                {
                        quakeevent.duration = System.Convert.ToSingle(args[0], CultureInfo.InvariantCulture);
                        quakeevent.type = args[1].Contains("v") ? CameraManager.QUAKE_TYPE.PORTRAIT : CameraManager.QUAKE_TYPE.HORIZONTAL;
                        quakeevent.strength = System.Convert.ToSingle(args[2], CultureInfo.InvariantCulture);
                }
                state.Immediate<ImmediateState>().quake = quakeevent;
                break;

            default:
                return false;
            }

            return true;
        }



        override public void Force(bool playing) {
            // Releases the popup hold, so IsReady returns true even if the popup is still open.
            if (m_busyMsgBox) {
                m_busyMsgBox = false;
            }
        }

        override public void Init() {
            m_busyMsgBox = false;
            m_legacyNicknames = null;
        }

        override public bool IsReady() {
            return !m_busyMsgBox;
        }

        /// <summary>
        /// The map is created first, so it stays non-null and is not reloaded even when the
        /// resource is missing or fails to parse.
        /// </summary>
        void LoadLegacyNicknames() {
            m_legacyNicknames = new Dictionary<string, string>();
            var doc = ResourcesProvider.LoadText("canvas");

            if (string.IsNullOrEmpty(doc)) {
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, the parser does not fetch external DTDs or entities.
            xmlDoc.XmlResolver = null;
            try {
                xmlDoc.LoadXml(doc);
                XmlElement root = xmlDoc.DocumentElement;
                // Only a root element named canvas is accepted. Its direct character children
                // supply name and nickname attributes; entries missing either are skipped, and
                // later duplicates overwrite earlier ones.
                if (root == null || root.Name != "canvas") {
                    return;
                }

                XmlNodeList characterNodes = root.SelectNodes("character");

                foreach (XmlElement character in characterNodes) {
                    var name = character.GetAttribute("name");
                    var nickname = character.GetAttribute("nickname");
                    if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(nickname)) {
                        m_legacyNicknames[name] = nickname;
                    }
                }
            } catch (XmlException) {
                // ignore error
            }
        }

        override public void ApplyState(CommandEngine engine, SceneStateManager.State state_, SceneStateManager.State applied_) {
            var current = state_.Permanent<PermanentState>();
            var applied = applied_.Permanent<PermanentState>();

            if (!string.Equals(current.text, applied.text)) {
                // Only the displayed copy goes through ReplacePlayerName, and a null text shows as
                // empty; applied.text keeps the raw text for the next comparison.
                var text = GameManager.ReplacePlayerName(current.text);
                GameUIManager.Instance.ChangeText(text ?? string.Empty, true);

                applied.text = current.text;
            }

            if (!string.Equals(current.speakerName, applied.speakerName)) {
                var name = current.speakerName;
                string nicknameLegacy = null;

                // The nickname map loads on the first speaker change.
                if (m_legacyNicknames == null) {
                    LoadLegacyNicknames();
                }
                // A null or empty speaker is passed on unchanged; otherwise a nickname, if
                // present, replaces the name before ReplacePlayerName runs.
                if (!string.IsNullOrEmpty(current.speakerName)) {
                    m_legacyNicknames.TryGetValue(current.speakerName, out nicknameLegacy);
                    name = GameManager.ReplacePlayerName(nicknameLegacy == null ? name : nicknameLegacy);
                }

                GameUIManager.Instance.ChangeSpeakerText(name);
                applied.speakerName = current.speakerName;
            }

            if (current.textHidden != applied.textHidden) {
                GameUIManager.Instance.TextBoxHidden = current.textHidden;
                applied.textHidden = current.textHidden;
            }

            if (current.uiHidden != applied.uiHidden) {
                GameUIManager.Instance.UIHidden = current.uiHidden;
                applied.uiHidden = current.uiHidden;
            }

            var imCurrent = state_.Immediate<ImmediateState>();
            if (imCurrent.popup != null) {
                // msgbox
                m_busyMsgBox = true;
                GameUIManager.Instance.OpenPopupConfirm(imCurrent.popup.title, imCurrent.popup.content, () => {
                    m_busyMsgBox = false;
                });
            }

            if (imCurrent.fade != null) {
                // Fades use a fixed 0.5 duration and a black colour.
                GameUIManager.Instance.FadeScreen.Fade(imCurrent.fade.Value, 0.5f, null, FadeScreenUI.FADE_COLOR.BLACK);
            }

            if (imCurrent.flash) {
                GameUIManager.Instance.FadeScreen.Flash(null);
            }

            if (imCurrent.quake != null) {
                CameraManager.Instance.Quake(imCurrent.quake.duration, imCurrent.quake.type, imCurrent.quake.strength);
            }

            // Runs last, after any text change above has been sent.
            if (imCurrent.restartTextAnimation) {
                GameUIManager.Instance.RestartTextAnimation();
            }
        }

        /// <summary>
        /// Fills both the permanent and the immediate parts from the same JSON text.
        /// </summary>
        override public void StateFromJSON(string json, SceneStateManager.State state) {
            state.permanent.FromJson<PermanentState>(json);
            state.immediate.FromJson<ImmediateState>(json);
        }
    }
}
