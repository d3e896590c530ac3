using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    /// <summary>
    /// Debug options of a development build: each row calls DebugManager (delete the cache, grant rubies, tickets or
    /// points, reset the user's flags or assets) and the toggle sets its show-debug-info flag.
    /// </summary>
    public class ModalDebug : GNUIModal
    {
        [SerializeField] private Toggle m_ShowDebugInfo;

        public override void Init()
        {
            base.Init();
            m_ShowDebugInfo.isOn = DebugManager.Instance.ShowDebugInfo;
        }

        /// <summary>The coroutine runs on DebugManager, which outlives this modal.</summary>
        public void OnDeleteCache()
        {
            DebugManager.Instance.StartCoroutine(DebugManager.Instance.DeleteCache());
        }

        public void OnAddRubies()
        {
            DebugManager.Instance.AddRubies();
        }

        public void OnAddTickets()
        {
            DebugManager.Instance.AddTickets();
        }

        public void OnAddPoint()
        {
            DebugManager.Instance.AddPoint();
        }

        public void OnInitFlag()
        {
            DebugManager.Instance.InitFlag();
        }

        public void OnInitAsset()
        {
            DebugManager.Instance.InitAsset();
        }

        public void OnShowDebugInfo(bool show)
        {
            DebugManager.Instance.ShowDebugInfo = show;
        }
    }
}
