using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    /// <summary>
    /// Text input modal. Data: "title", "cbOk" (Action&lt;string&gt;) gets the text on OK, "validateFunc"
    /// (Func&lt;string,bool&gt;) keeps the modal open while it says no, "cancelable" (bool, default true) shows the cancel
    /// button.
    /// </summary>
    public class ModalInput : GNUIModal
    {
        [SerializeField] private Text m_Title;
        [SerializeField] private InputField m_Input;
        [SerializeField] private GameObject m_CancelButton;

        public override void Init()
        {
            base.Init();
            m_Title.text = Data.ContainsKey("title") ? (string)Data["title"] : string.Empty;
            m_Input.text = string.Empty;
            m_CancelButton.SetActive(!Data.ContainsKey("cancelable") || (bool)Data["cancelable"]);
        }

        public void OnOK()
        {
            string text = m_Input.text;
            if (Data.ContainsKey("validateFunc") && !((Func<string, bool>)Data["validateFunc"])(text))
            {
                return;
            }
            if (Data.ContainsKey("cbOk"))
            {
                ((Action<string>)Data["cbOk"])(text);
            }
            Hide();
        }
    }

    /// <summary>
    /// Message modal. Data: "title", "message", and the actions "cbOk" and "cbCancel"; the cancel button shows only
    /// with a "cbCancel". Either button closes it, then runs its action.
    /// </summary>
    public class ModalConfirm : GNUIModal
    {
        [SerializeField] private Text m_Title;
        [SerializeField] private Text m_Message;
        [SerializeField] private GameObject m_BtnCancel;

        public override void Init()
        {
            base.Init();
            m_Title.text = Data.ContainsKey("title") ? (string)Data["title"] ?? string.Empty : string.Empty;
            m_Message.text = Data.ContainsKey("message") ? (string)Data["message"] ?? string.Empty : string.Empty;
            m_BtnCancel.SetActive(Data.ContainsKey("cbCancel") && Data["cbCancel"] != null);
        }

        public void OnOK()
        {
            Close("cbOk");
        }

        public void OnCancel()
        {
            Close("cbCancel");
        }

        private void Close(string key)
        {
            object action;
            Data.TryGetValue(key, out action);
            Hide();
            if (action != null)
            {
                ((Action)action)();
            }
        }
    }

    /// <summary>
    /// A settings row: shows Data "title" and runs Data "OnClick" (Action) when clicked. Both are read when needed,
    /// so keys the caller adds after loading the row still count.
    /// </summary>
    public class SettingItem : GNUIComponent
    {
        [SerializeField] private Text m_Title;

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            m_Title.text = Data.ContainsKey("title") ? (string)Data["title"] : string.Empty;
        }

        public void OnClick()
        {
            object onClick;
            if (Data.TryGetValue("OnClick", out onClick) && onClick != null)
            {
                ((Action)onClick)();
            }
        }
    }
}
