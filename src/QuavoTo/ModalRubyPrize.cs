using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    /// <summary>
    /// Prize notice. It fills in text and keeps the callback only when Data has both "cbOk" and
    /// "message"; "title" is optional.
    /// </summary>
    public class ModalRubyPrize : GNUIModal
    {
        [SerializeField] private Text m_Message;
        [SerializeField] private Text m_Title;
        private Action cbOk;

        void Awake()
        {
        }

        public override void Init()
        {
            base.Init();
            // The message and callback are cleared in Init so nothing from an earlier opening
            // shows or runs before the new Data is applied a frame later.
            m_Message.text = string.Empty;
            cbOk = null;
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            if (Data != null &&
                Data.ContainsKey("cbOk") &&
                Data.ContainsKey("message"))
            {
                if (m_Message != null)
                {
                    m_Message.text = (string)Data["message"];
                }
                if (m_Title != null && Data.ContainsKey("title"))
                {
                    m_Title.text = (string)Data["title"];
                }
                cbOk = (Action)Data["cbOk"];
            }
        }

        /// <summary>
        /// OKボタンの処理
        /// </summary>
        public void OnOK()
        {
            // cbOk stays null when Data lacked its keys, so OK then only closes the modal.
            if (cbOk != null)
                cbOk();
            Hide();
        }
    }
}
