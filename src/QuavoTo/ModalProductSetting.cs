/*
 * Builds the settings list for one drama, taken from the DramaMasterData entry of Data. Init
 * destroys earlier rows and reads the drama's pre-download flag, and ExecuteAfterOneFrame then
 * adds the rows: a progress reset when prologue save slot 1 exists, a delete row when the
 * package's assets exist, and a pre-download toggle. Every row and divider goes into
 * m_SettingObjList, so ClearObjects can remove them before Resume or a finished delete rebuilds
 * the list from the current state. Reset and delete both ask for confirmation and show a loading
 * overlay while they run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
    public class ModalProductSetting : GNUIModal
    {
        [SerializeField] private Transform m_Content;

        /// <summary>
        /// Pre-download setting for the current drama, read in Init and replaced by the toggle,
        /// which also stores and saves it.
        /// </summary>
        private bool downloadAssetFirstFlg = false;

        /// <summary>
        /// Every row and divider created here. A row not added to this list would survive a rebuild
        /// and show twice.
        /// </summary>
        private List<GameObject> m_SettingObjList = new List<GameObject>();


        public override void Init()
        {
            base.Init();
            ClearObjects();

            //エピソードデータ取得
            DramaMasterData dmd = (DramaMasterData)Data["DramaMasterData"];

            //事前DL設定取得
            downloadAssetFirstFlg = UserDataManager.Instance.UserLocal.IsDownloadFirst(dmd.DramaId);
        }
        /// <summary>
        /// Rows are built here, not in Init, and the toggle row starts from the
        /// downloadAssetFirstFlg that Init has already read.
        /// </summary>
        public override void ExecuteAfterOneFrame()
        {
            base.ExecuteAfterOneFrame();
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

        /// <summary>
        /// Rebuilds from scratch, so the rows match the current save data and assets. For example,
        /// the delete row is gone once the package's assets have been removed.
        /// </summary>
        public override void Resume()
        {
            ClearObjects();
            LoadItems();
        }

        private void ResetPrologueProgress()
        {
            UIManager.ShowMessageModal(MasterDataManager.Instance.I18N("EPISODE_DATA_RESET"), () =>
            {
                DramaMasterData dmd = (DramaMasterData)Data["DramaMasterData"];
                // Uses save slot 1 of the prologue episode, the same slot LoadItems checks before
                // it offers this row. A null load skips the reset, and no overlay is shown.
                if (GameManager.Instance.ExistsSaveData(dmd.DramaId, dmd.PrologueEpisodeId, 1))
                {
                    UserSaveData saveData = GameManager.Instance.LoadSaveData(dmd.DramaId, dmd.PrologueEpisodeId, 1);
                    if (saveData != null)
                    {
                        // The success and failure callbacks both hide the overlay, so it is hidden
                        // whichever way the request ends.
                        GNUIBase loading = GlobalSceneManager.ShowLoading(true);
                        ApiManager.Instance.RequestUserStoryReset(saveData, () =>
                        {
                            //別シーンでloadingが既に無くなる可能性があるので存在チェック
                            if (loading != null)
                                loading.Hide();
                        }, () =>
                        {
                            //別シーンでloadingが既に無くなる可能性があるので存在チェック
                            if (loading != null)
                                loading.Hide();
                        });
                    }
                }
            }, () => { });
        }

        private void DeleteDramaFile()
        {
            UIManager.ShowMessageModal(MasterDataManager.Instance.I18N("DRAMA_DATA_DELETE"), () =>
            {
                StartCoroutine(DeleteAssets());
            }, () => { });
        }
        /// <summary>
        /// Runs as a coroutine so it can wait half a second after the delete. It then hides the
        /// overlay and calls Resume, which rebuilds the rows now that the assets are missing.
        /// </summary>
        private IEnumerator DeleteAssets()
        {
            GNUIBase loading = GlobalSceneManager.ShowLoading(true);
            DramaMasterData dmd = (DramaMasterData)Data["DramaMasterData"];
            GameManager.DeleteAssets(dmd.PackageName);
            yield return new WaitForSeconds(0.5f);
            //別シーンでloadingが既に無くなる可能性があるので存在チェック
            if (loading != null)
                loading.Hide();
            Resume();
        }

        private void LoadItems()
        {
            //エピソードデータ取得
            DramaMasterData dmd = (DramaMasterData)Data["DramaMasterData"];

            //セーブデータ有り
            if (GameManager.Instance.ExistsSaveData(dmd.DramaId, dmd.PrologueEpisodeId, 1))
            {

                // An EpisodeList of one or no episodes gets the episode label, and a longer one
                // gets the prologue label. For example, Count 1 picks EPISODE_RESET and Count 3
                // picks PROLOGUE_RESET.
                string resetText = (dmd.EpisodeList.Count <= 1) ?
                    MasterDataManager.Instance.I18N("EPISODE_RESET") :
                    MasterDataManager.Instance.I18N("PROLOGUE_RESET");

                AddSettingItem(resetText, "Items/SettingItems/ResetItem", () =>
                {
                    ResetPrologueProgress();
                });
            }
            // This divider is added whether or not the reset row was.
            AddLine();

            if (GameManager.ExistAssets(dmd.PackageName))
            {
                AddSettingItem(MasterDataManager.Instance.I18N("DATA_DELETE"), "Items/SettingItems/DeleteItem", () =>
                {
                    DeleteDramaFile();
                });
                AddLine();
            }
            AddSettingItemToggle(MasterDataManager.Instance.I18N("DOWNLOAD_ALL_FIRST"), "Items/SettingItems/DownloadAllItem", downloadAssetFirstFlg, (flg) =>
            {
                downloadAssetFirstFlg = flg;
                UserDataManager.Instance.UserLocal.SetDownloadFirstFlg(dmd.DramaId, downloadAssetFirstFlg);
                UserDataManager.Instance.SaveUserLocalData();

            });

        }

        private void AddLine()
        {
            GameObject line = PrefabManager.LoadPrefab("Items/LineItem", parent: m_Content);
            m_SettingObjList.Add(line);
        }

        private void AddSettingItem(string title, string item = "Items/SettingItem", Action cb = null)
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "title", title },
                { "OnClick", cb }
            };
            GNUIBase viewObj = GNUIManager.LoadUIBase(item, m_Content, data, autoRemap: true);
            m_SettingObjList.Add(viewObj.gameObject);
        }

        private void AddSettingItemToggle(string title, string item, bool toggleVar, Action<bool> cb = null)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();

            GNUIBase viewObj = GNUIManager.LoadUIBase(item, m_Content, data, autoRemap: true);
            var tgl = viewObj.GetComponentInChildren<UnityEngine.UI.Toggle>();
            // isOn is set before the listener below is attached, so showing the stored value does
            // not call cb and save it again.
            tgl.isOn = toggleVar;
            data["title"] = title;
            // The click action reports the toggle's current state and does not change it.
            data["OnClick"] = new Action(() =>
            {
                if (cb != null)
                    cb(tgl.isOn);
            });

            // Every change of the toggle, whether from a tap or from code, passes the new value to
            // cb.
            tgl.onValueChanged.AddListener((bool newVal) =>
            {
                if (cb != null)
                    cb(newVal);
            });
            m_SettingObjList.Add(viewObj.gameObject);

        }



    }
}
