/*
 * Loads view prefabs from Resources, instantiates them under a parent, and starts each in a fixed
 * order: Remap if asked, then Data, Init, and ExecuteAfterOneFrame on the next frame through a
 * coroutine. That coroutine runs on the object given to InitBaseCourutine while it is active,
 * otherwise on the view itself. PrefabManager instantiates plain prefabs the same way but starts
 * nothing. A missing path logs an error and returns null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
    /// <summary>
    /// Loads views (prefabs under Resources) and starts them: Data, Init, and ExecuteAfterOneFrame one frame later.
    /// </summary>
    public static class GNUIManager
    {
        /// <summary>
        /// Null until InitBaseCourutine is called, in which case InitialiseUI falls back to the
        /// view.
        /// </summary>
        private static MonoBehaviour m_base;

        /// <summary>The live object that runs the one-frame-later calls, so they run even for views that hide themselves in Init.</summary>
        public static void InitBaseCourutine(MonoBehaviour coroutineBase)
        {
            m_base = coroutineBase;
        }

        public static GNUIBase LoadUIBase(string path, Transform parent, IDictionary<string, object> data = null, bool autoRemap = false)
        {
            var prefab = Resources.Load<GameObject>(path);
            if (prefab == null)
            {
                Debug.LogError("View not found: " + path);
                return null;
            }
            return LoadUIBase(prefab, parent, data, autoRemap);
        }

        public static T LoadUIBase<T>(string path, Transform parent, IDictionary<string, object> data = null, bool autoRemap = false) where T : GNUIBase
        {
            // A view that is not a T yields null, although it was still instantiated and started.
            return LoadUIBase(path, parent, data, autoRemap) as T;
        }

        public static GNUIBase LoadUIBase(GameObject prefab, Transform parent, IDictionary<string, object> data = null, bool autoRemap = false)
        {
            // Only the prefab's root object is searched, so the view component must sit there.
            GNUIBase ui = Object.Instantiate(prefab, parent, false).GetComponent<GNUIBase>();
            if (autoRemap)
            {
                ui.Remap();
            }
            InitialiseUI(ui, data);
            return ui;
        }

        /// <summary>The view keeps the dictionary it is given, so keys added later are still seen.</summary>
        public static void InitialiseUI(GNUIBase ui, IDictionary<string, object> data = null)
        {
            ui.Data = data ?? new Dictionary<string, object>();
            ui.Init();
            // If neither candidate is active, for example a view that hid itself in Init with no
            // base set, ExecuteAfterOneFrame never runs.
            MonoBehaviour runner = m_base != null && m_base.isActiveAndEnabled ? m_base : ui;
            if (runner.isActiveAndEnabled)
            {
                runner.StartCoroutine(AfterOneFrame(ui));
            }
        }

        private static IEnumerator AfterOneFrame(GNUIBase ui)
        {
            yield return null;
            // A view destroyed during the waited frame compares equal to null in Unity, so the
            // call is skipped.
            if (ui != null)
            {
                ui.ExecuteAfterOneFrame();
            }
        }
    }

    public static class PrefabManager
    {
        public static GameObject LoadPrefab(string path, Transform parent)
        {
            var prefab = Resources.Load<GameObject>(path);
            if (prefab == null)
            {
                Debug.LogError("Prefab not found: " + path);
                return null;
            }
            return Object.Instantiate(prefab, parent, false);
        }
    }
}
