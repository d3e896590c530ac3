/*
 * Builds the settings modal as rows spawned under m_Content: a rename row, and in debug builds
 * rows for auto play, chapter change, jump and a debug-info toggle, each followed by a separator
 * line. Init stops auto play and clears old rows. The rows are built one frame later in
 * ExecuteAfterOneFrame, and Resume clears and rebuilds them. Every spawned row is recorded in
 * m_SettingObjList so that ClearObjects can destroy them all before a rebuild.
 */
using System;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
using QuavoToPlay;
using UnityEngine;
using UnityEngine.UI;
using Handlebars;

namespace QuavoTo
{
    /**
     * Settings box.
     */
    public class GameSettingUI : GNUIModal
    {
        [SerializeField]
        private Transform m_Content;
        
        #region Open controller

        /// <summary>
        /// Tracks every row and line that LoadItems spawns; without it, a rebuild would leave the
        /// earlier rows in place beside the new ones.
        /// </summary>
        List<GameObject> m_SettingObjList = new List<GameObject>();
        
        public override void Init()
        {
            base.Init();
            ClearObjects();
            GameManager.Instance.AutoStop();
        }

        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
            LoadItems();
        }
        
        void ClearObjects()
        {
            foreach (var obj in m_SettingObjList)
            {
                Destroy(obj);
            }
            // The list is emptied so that the next clear does not try to destroy these objects
            // again.
            m_SettingObjList.Clear();
        }
        
        #endregion
        
        #region Setting events
        
        public override void Resume()
        {
            // Clearing before loading keeps a returning modal from showing each row twice.
            ClearObjects();
            LoadItems();
        }

        public void OpenNameSetting()
        {
            StartCoroutine(GameUIManager.OpenInputNickName(true));
        }

        void LoadItems()
        {
            // Rows are added under m_Content in the order of these calls.
            AddSettingItem(MasterDataManager.Instance.I18N("SETTING_NAME"), "Items/SettingItems/RenameItem", () =>
            {
                OpenNameSetting();
            });
            
            AddLine();
            
            // -------------------------------------------
            // DEBUG
            // -------------------------------------------
            
            if (DebugManager.Instance.IsDebugBuild)
            {
                AddSettingItem("AUTO", "Items/SettingItem", () =>
                {
                    GameManager.Instance.Auto();
                    // Auto play starts and the modal closes at once, so the game runs without the
                    // settings open.
                    Hide();
                });
                AddLine();
                AddSettingItem("CHAPTER CHANGE", "Items/SettingItem", () =>
                {
                    GameUIManager.ShowModal(ModalName.MODAL_CHAPTER_LIST);
                });
                AddLine();
                AddSettingItem("JUMP TO", "Items/SettingItem", () =>
                {
                    StartCoroutine(GameUIManager.OpenInputJumpCommand());
                });
                AddLine();
                AddSettingItemToggle("SHOW DEBUG INFO", DebugManager.Instance.ShowDebugInfo, 
                    "Items/SettingItemToggle", (bool newVal) =>
                    {
                        DebugManager.Instance.ShowDebugInfo = newVal; 
                        GameUIManager.Instance.InGameDebugUI.gameObject.SetActive(newVal);
                    });

                AddLine();
            }
        }

        void AddLine()
        {
            // Separator lines are tracked too, so ClearObjects removes them along with the items.
            var obj = PrefabManager.LoadPrefab("Items/LineItem", m_Content);
            m_SettingObjList.Add(obj);
        }
        
        void AddSettingItem(string title, string item = "Items/SettingItem", Action cb = null)
        {
            var data = new Dictionary<string, object>();
            
            data["title"] = title;
            data["OnClick"] = cb;
            // The title and the click action reach the row through the data dictionary handed to
            // LoadUIBase.
            var obj = GNUIManager.LoadUIBase(item, m_Content, data);
            m_SettingObjList.Add(obj.gameObject);
        }
        
        void AddSettingItemToggle(string title, bool toggleVar, string item = "Items/SettingItemToggle", Action<bool> cb = null)
        {
            var data = new Dictionary<string, object>();
            
            // The row is created first because its Toggle child is needed to set the starting
            // state and wire the callbacks.
            var obj = GNUIManager.LoadUIBase(item, m_Content, data);
            var tgl = obj.GetComponentInChildren<Toggle>();
            // isOn is set before the listener below is added, so showing the saved value does not
            // call cb.
            tgl.isOn = toggleVar;
            data["title"] = title;
            // A click on the row passes the toggle's state at click time, not the value captured
            // when the row was built.
            data["OnClick"] = new Action(() =>
            {
                if (cb != null)
                    cb(tgl.isOn);
            });

            // Changes made on the Toggle itself also reach cb, with the new value.
            tgl.onValueChanged.AddListener((bool newVal) =>
            {
                if (cb != null)
                    cb(newVal);
            });
            
            m_SettingObjList.Add(obj.gameObject);
        }
        #endregion
    }
}
