using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuavoTo
{
    /// <summary>
    /// Base of every view that GNUIManager loads: it gets its Data, then Init, then ExecuteAfterOneFrame a frame
    /// later; Hide closes it.
    /// </summary>
    public class GNUIBase : MonoBehaviour
    {
        public IDictionary<string, object> Data;

        /// <summary>Set by whoever keeps the view open (the modal stack), called once when it hides.</summary>
        internal Action onHidden;

        public virtual void Init()
        {
        }

        public virtual void ExecuteAfterOneFrame()
        {
        }

        /// <summary>Called when a view opened over this one closes.</summary>
        public virtual void Resume()
        {
        }

        /// <summary>Looks up the view's parts before Init when the loader asks for it (autoRemap).</summary>
        public virtual void Remap()
        {
        }

        public void Hide(Action onHide = null)
        {
            gameObject.SetActive(false);
            var hidden = onHidden;
            onHidden = null;
            if (hidden != null)
                hidden();
            if (onHide != null)
                onHide();
        }

        /// <summary>Hides the view at once.</summary>
        public void HideImmediately()
        {
            Hide();
        }

        /// <summary>The first T below this view (hidden ones too) on an object of that name.</summary>
        public T GetElement<T>(string name) where T : Component
        {
            return GetComponentsInChildren<T>(true).FirstOrDefault(e => e.name == name);
        }

        public List<T> GetElements<T>() where T : Component
        {
            return GetComponentsInChildren<T>(true).ToList();
        }
    }

    public class GNUIWindow : GNUIBase
    {
    }

    public class GNUIModal : GNUIBase
    {
    }

    public class GNUIComponent : GNUIBase
    {
    }
}
