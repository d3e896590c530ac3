/*
 * Runs the main dialogue box: a speaker box sized to its name, the context text, and background
 * images tinted with the user's saved alpha. SetContext either writes text at once or parses it
 * with RichParser and tweens a character count named typeLetters. Each update rebuilds the visible
 * prefix with GetText. The tween's end, or CompleteTypeAnimation, writes the full text and clears
 * TypeWriting. RichParser strips rich-text tags, records where they open and close, and restores
 * those covering a requested prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Debug = UnityEngine.Debug;
using QuavoToPlay;
using UnityEngine;
using UnityEngine.UI;
using Handlebars;

namespace QuavoTo
{
    public enum VideoPlayMode
    {
        CLICK_TO_CONTINUE,
        SKIPPABLE,
        UNSKIPPABLE,
    }

    /**
     * Main text-box of the game.<br/>
     * Shows text character by character or with custom transition effects.<br/>
     * Together with imageManager shows any kind of script
     */
    public class GameTextUI : GNUIGameComponent
    {
        [SerializeField] private RectTransform speakerBox;
        [SerializeField] private Text speakerName;
        [SerializeField] public Text context;

        public static int bigFontSize = 34;
        public static int smallFontSize = 30;
        /// <summary>
        /// The first read of a missing key stores 0, so the preference exists as the small font
        /// from then on; any stored value other than 1 reads as false.
        /// </summary>
        public static bool useBigFont
        {
            get
            {
                if (PlayerPrefs.HasKey("useBigFont"))
                {
                    return PlayerPrefs.GetInt("useBigFont") == 1;
                }

                PlayerPrefs.SetInt("useBigFont", 0);
                PlayerPrefs.Save();
                return false;
            }
            set
            {
                PlayerPrefs.SetInt("useBigFont", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Selects the typed path in SetContext; while false, text is written whole and
        /// RestartAnimation does nothing.
        /// </summary>
        private bool UseTypeAnimation;

        private const string TXT_BG = "textbg";
        private const string SPEAKER_BG = "speakerbg";
        
        public Image textbg;
        public Image speakerbg;

        /// <summary>
        /// Backing value for dialogBoxAlpha; it is stored unclamped, and only the value written to
        /// the images is clamped to 0..1.
        /// </summary>
        private float _alpha = 1f;
        
        private bool typeWriting = false;
        public bool TypeWriting { get { return typeWriting; } }

        /// <summary>
        /// Parser for the text being typed; it is kept after typing ends so that onTypeLetterEnd
        /// and RestartAnimation can reuse it.
        /// </summary>
        RichParser m_richParser;

        #region Open/Close Controller

        public override void Init()
        {
            base.Init();
            SetSpeakerName(string.Empty);
            SetContext(string.Empty, false);
            
            // Get Box.
            var images = this.GetComponentsInChildren<Image>(true).ToList();
            
            // References set in the Inspector come first; the name lookup only fills fields left
            // empty, and it includes inactive children.
            if (!this.textbg)
            {
                this.textbg = images.FirstOrDefault(img => img.name == TXT_BG);
            }

            if (!this.speakerbg)
            {
                this.speakerbg = images.FirstOrDefault(img => img.name == SPEAKER_BG);
            }
            
            // The saved alpha is applied after the images are found, because the setter only tints
            // images that are already assigned.
            dialogBoxAlpha = UserDataManager.Instance.UserLocal.DialogBoxAlpha;
            context.fontSize = useBigFont ? bigFontSize : smallFontSize;
        }

        void OnDestroy()
        {
            iTween.StopByName("typeLetters");
        }
        #endregion

        void Update()
        {
        }

        public void OnPause()
        {
            GameManager.Instance.Pause();
        }

        #region Drama Functions
        
        public void SetSpeakerName(string name)
        {
            if (name != null && name.Length > 0)
            {
                // Names shorter than ten characters are padded with spaces, so "Ann" gets seven
                // spaces and a short name still sizes the box like a ten-character string.
                if (name.Length < 10)
                    name += new String(' ', 10 - name.Length);
                speakerBox.gameObject.SetActive(true);
                speakerName.text = name;
                AdjustSpeakerBox();
            }
            else
            {
                speakerBox.gameObject.SetActive(false);
            }
        }

        void AdjustSpeakerBox()
        {
            // Width follows the text's preferred width, so this must run after the text is set;
            // the height is kept.
            speakerBox.sizeDelta = new Vector2(speakerName.preferredWidth, speakerBox.sizeDelta.y);
        }

        #endregion

        #region Animations

        /// <summary>
        /// Called by the tween with the current character count; a count at or past the end, or an
        /// empty text, ends the typing.
        /// </summary>
        void onTypeLetter(int index)
        {
            if (m_richParser.Length > 0 && index < m_richParser.Length)
            {
                context.text = m_richParser.GetText(index);
                return;
            }

            onTypeLetterEnd();
        }

        public void CompleteTypeAnimation()
        {
            // Stopping the tween first keeps a late update from overwriting the full text with a
            // partial one.
            iTween.StopByName("typeLetters");
            onTypeLetterEnd();
        }

        void onTypeLetterEnd()
        {
            // GetText with the full length puts every stored tag back into the final text.
            context.text = m_richParser.GetText(m_richParser.Length);
            typeWriting = false;
        }

        void StartTypeAnimation(float speed)
        {
            typeWriting = true;
            // The tween runs from 0 to the stripped length over length × speed seconds; at the
            // default 0.01, 250 visible characters take 2.5 seconds, and tags add nothing.
            iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", m_richParser.Length, "time", m_richParser.Length * speed, "onupdate", "onTypeLetter", "oncomplete", "onTypeLetterEnd", "name", "typeLetters"));
        }

        private float m_lastSpeed;
        public void SetContext(string text, bool animated, float speed = 0.01f)
        {
            if (UseTypeAnimation)
            {
                if (animated)
                {
                    // The parser is built before the tween starts, because the tween's length and
                    // every update read it.
                    m_richParser = new RichParser(text);
                    m_lastSpeed = speed;
                    StartTypeAnimation(speed);
                }
                else
                {
                    // A plain write cancels any typing in progress, so the tween cannot replace
                    // the text afterwards.
                    iTween.StopByName("typeLetters");
                    typeWriting = false;
                    context.text = text;
                }
            }
            else
            {
                context.text = text;
            }
        }

        public void RestartAnimation()
        {
            // Replays typing from the start with the last parsed text and speed.
            if(UseTypeAnimation)
                StartTypeAnimation(m_lastSpeed);
        }
        #endregion
        
        #region Dialog Box Alpha
        
        private void SetImgAlpha(Image img, float alpha)
        {
            // Images that Init could not find are null here and are skipped.
            if (!img)
            {
                return;
            }
            
            // Clamps to 0..1, so 1.5 becomes 1 and -0.2 becomes 0.
            alpha = Math.Max(Math.Min(alpha, 1f), 0f);
            var color = img.color;
            color.a = alpha;
            img.color = color;
        }

        private void UpdateBoxAlpha()
        {
            SetImgAlpha(textbg, _alpha);
            SetImgAlpha(speakerbg, _alpha);
        }

        public float dialogBoxAlpha
        {
            get
            {
                return _alpha;
            }
            set
            {
                _alpha = value;
                UpdateBoxAlpha();
            }
        }
        #endregion
        
        /// <summary>
        /// Pseudo Html/Rich parser, all tags are saved to be restored when required
        /// </summary>
        public class RichParser
        {
            /// <summary>
            /// The string with its tags removed; its length is what the typing counts.
            /// </summary>
            public string Text;

            class Tag
            {
                /// <summary>
                /// from and to are positions in the stripped Text; to stays -1 until a closing tag
                /// is matched.
                /// </summary>
                public int from;
                public int to;
                public string open;
                public string close;
            }

            private List<Tag> m_tags;

            public RichParser(string text)
            {
                this.Text = text;
                m_tags = new List<Tag>();

                var start = -1;
                while (true)
                {
                    // start points at the last character handled, so each search begins just after
                    // it.
                    start = Text.IndexOf('<', start + 1);
                    if (start < 0) break;
                    var tagStart = start;
                    start = Text.IndexOf('>', start + 1);
                    if (start < 0) break;
                    var tagLength = start + 1 - tagStart;
                    // A tag whose second character is '/' closes the most recent tag still open,
                    // so nested tags close in reverse order.
                    if (Text[tagStart + 1] == '/')
                    {
                        var tagFound = false;
                        for (int i = m_tags.Count - 1; i >= 0; i--)
                        {
                            if (m_tags[i].to >= 0) continue;
                            m_tags[i].to = tagStart;
                            m_tags[i].close = Text.Substring(tagStart, tagLength);
                            tagFound = true;
                            break;
                        }

                        // A closing tag with nothing open to match stays in Text as plain
                        // characters, and the search moves past it.
                        if (!tagFound) continue;
                    }
                    else
                    {
                        m_tags.Add(new Tag
                        {
                            open = Text.Substring(tagStart, tagLength),
                            from = tagStart,
                            to = -1,
                        });
                    }

                    // Removing the tag shifts the rest left, so start moves back by the tag length
                    // to stay on the same character. For "a<b>bc</b>d" this gives Text "abcd" with
                    // one tag from 1 to 3.
                    Text = Text.Remove(tagStart, tagLength);
                    start -= tagLength;
                }
            }

            public int Length
            {
                get { return Text.Length; }
            }

            public string GetText(int length)
            {
                // A length of zero or less gives an empty string, and a larger one is cut down to
                // Length.
                if (length <= 0) return string.Empty;
                if (length > Length) length = Length;
                string partial = Text.Substring(0, length);
                // Inserting from the last tag back keeps the earlier stored positions valid. A tag
                // opened inside this one is closed inside it too, and its tags are in already, so
                // this closing tag goes after them.
                for (int i = m_tags.Count - 1; i >= 0; i--)
                {
                    // Only tags opening before the cut are restored, and a tag still open at the
                    // cut is closed there; with the tag above, length 2 gives "a<b>b</b>".
                    if (m_tags[i].from < length)
                    {
                        if (m_tags[i].to >= 0)
                        {
                            // at steps past the open and close text of inner tags that were
                            // inserted before this closing point.
                            int to = m_tags[i].to <= length ? m_tags[i].to : length, at = to;
                            for (int j = i + 1; j < m_tags.Count; j++)
                                if (m_tags[j].from < to)
                                    at += m_tags[j].open.Length + m_tags[j].close.Length;
                            partial = partial.Insert(at, m_tags[i].close);
                        }

                        // Each opening tag goes in at its stored start, which later tags never
                        // shifted because they lie to its right.
                        partial = partial.Insert(m_tags[i].from, m_tags[i].open);
                    }
                }

                // When the cut falls inside a word, the rest of the word is appended in a
                // zero-alpha color tag, so it is laid out but not seen. For length 2 the example
                // yields "a<b>b</b><color=#00000000>cd</color>".
                if (length < Length && !char.IsWhiteSpace(Text[length - 1]) && !char.IsWhiteSpace(Text[length]))
                {
                    partial = partial.Insert(partial.Length, "<color=#00000000>");
                    // The scan stops at the next whitespace or at the end of Text, so only the
                    // current word is added.
                    for (int i = length; i <= Length; i++)
                    {
                        if (i == Length || char.IsWhiteSpace(Text[i]))
                        {
                            partial = partial.Insert(partial.Length, Text.Substring(length, i - length));
                            break;
                        }
                    }

                    partial = partial.Insert(partial.Length, "</color>");
                }

                return partial;
            }
        }
    }
}
