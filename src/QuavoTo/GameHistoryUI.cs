using System.Collections;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
using QuavoToPlay;
using UnityEngine;
using UnityEngine.UI;
using Handlebars;
using MsgPack.Serialization;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace QuavoTo
{
    /**
     * Managers for the script history box
     */
    public class GameHistoryUI : GNUIGameComponent
    {
        [SerializeField] private GameObject m_Content;
        [SerializeField] private ScrollRect m_ScrollRect;

        public override void Init()
        {
            base.Init();
            Hide();
        }

        public void Open(Dictionary<string, object> data = null)
        {
            if (data != null && data.ContainsKey("message"))
            {
                var message = (string) data["message"];
            }
        }

        private IEnumerator ResizeItems()
        {
            yield return null;
            m_ScrollRect.gameObject.SetActive(false);
            m_ScrollRect.gameObject.SetActive(true);
            m_ScrollRect.normalizedPosition = new Vector2(1f, 0);
        }

        void Update()
        {
        }
    }
}
