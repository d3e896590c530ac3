/*
 * Builds the app-wide settings list each time the modal opens: Init destroys the rows from the
 * last opening, and ExecuteAfterOneFrame adds them again. Rows either open other modals (user
 * settings, language, debug) or open external pages in the browser, with dividers between them.
 * Every row and divider is kept in m_SettingObjList so ClearObjects can remove it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
    public class ModalSetting : GNUIModal
    {
        [SerializeField] private Transform m_Content;

        /// <summary>
        /// Tracks the created rows. Anything not added here is left behind when the list is
        /// rebuilt.
        /// </summary>
        private List<GameObject> m_SettingObjList = new List<GameObject>();


        public override void Init()
        {
            base.Init();
            ClearObjects();
        }
        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            //デバッグ用Options表示ボタン設定
            LoadItems();
        }

        private void ClearObjects()
        {
            foreach (GameObject obj in m_SettingObjList)
            {
                Destroy(obj);
            }

            m_SettingObjList.Clear();
        }


        private void LoadItems(bool debugOpts = false)
        {
            AddSettingItem(MasterDataManager.Instance.I18N("USER_SETTING_TITLE"), "Items/SettingItems/UserSettingItem", () =>
            {
                UIManager.ShowModal(ModalName.MODAL_USER_SETTING);
                return;
            });

            //言語
            if (MasterDataManager.Instance.LanguageList.Count > 1)
            {
                // The language row and its divider appear only when more than one language is
                // available.
                AddLine();
                AddSettingItem(MasterDataManager.Instance.I18N("SETTING_LANGUAGE", UserDataManager.Instance.UserStatus.LanguageId), "Items/SettingItems/LanguageItem", () =>
                {
                    UIManager.ShowModal(ModalName.MODAL_LANGUAGE);
                });
            }

            //Facebook
            AddLine();
            // These social and legal rows use fixed titles or text keys and open their page with
            // Application.OpenURL, which leaves the app.
            AddSettingItem("Facebook", "Items/SettingItems/FacebookItem", () =>
            {
                Application.OpenURL("https://www.facebook.com/examplestudio");
            });
            //Instagram
            AddLine();
            AddSettingItem("Instagram", "Items/SettingItems/InstagramItem", () =>
            {
                Application.OpenURL("https://www.instagram.com/examplestudio");
            });
            //利用規約
            AddLine();
            AddSettingItem(MasterDataManager.Instance.I18N("TERMS_TITLE"), "Items/SettingItems/TermsItem", () =>
            {
                Application.OpenURL("https://www.studio.example/ja/terms");
            });
            //プライバシーポリシー
            AddLine();
            AddSettingItem(MasterDataManager.Instance.I18N("PRIVACY_POLICY_TITLE"), "Items/SettingItems/PrivacyPolicyItem", () =>
            {
                Application.OpenURL("https://www.studio.example/en/privacy-poilicy");
            });

            //お問い合わせ
            AddLine();
            AddSettingItem(MasterDataManager.Instance.I18N("CONTACT_TITLE"), "Items/SettingItems/ContactItem", () =>
            {
                // The user's identifier is appended as the user_id query value.
                string url = @"https://support.studio.example/?user_id=" + UserDataManager.Instance.UserStatus.identifier;
                Application.OpenURL(url);
            });

            // This divider closes the list after the contact row.
            AddLine();

            //高度なオプションを表示（開発用）
            if (DebugManager.Instance.IsDebugBuild)
            {
                // Only debug builds get this row, which opens the debug modal.
                AddSettingItem("Debug Options", "Items/SettingItem", () =>
                {
                    UIManager.ShowModal(ModalName.MODAL_DEBUG);
                });
                AddLine();
            }

        }

        private void AddLine()
        {
            GameObject line = PrefabManager.LoadPrefab("Items/LineItem", parent: m_Content);
            m_SettingObjList.Add(line);
        }

        /// <summary>
        /// Passes the title and click callback to the prefab through the data dictionary. item
        /// defaults to the plain row prefab.
        /// </summary>
        private void AddSettingItem(string title, string item = "Items/SettingItem", System.Action cb = null)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "title", title },
                { "OnClick", cb }
            };
            GNUIBase viewObj = GNUIManager.LoadUIBase(item, m_Content, data, autoRemap: true);
            m_SettingObjList.Add(viewObj.gameObject);
        }

        /// <summary>
        /// Builds a row from the toggle prefab, with the title and click callback, and tracks it
        /// for clearing.
        /// </summary>
        private void AddSettingItemToggle(string title, ref bool toggleVar, System.Action cb = null)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "title", title },
                { "OnClick", cb }
            };
            GNUIBase viewObj = GNUIManager.LoadUIBase("Items/SettingItemToggle", m_Content, data, autoRemap: true);

            m_SettingObjList.Add(viewObj.gameObject);

        }

    }
}
