/*
 * Fades a full-screen image between transparent and opaque black or white with an iTween value
 * tween named screenFade. Fade does every fade: it shows the image, sets its color and starting
 * alpha, and runs the tween. When the tween completes, the image is hidden after a fade in, and
 * then the caller's callback runs. FadeTask wraps Fade as a coroutine, and Flash chains two short
 * white fades.
 */
using System;
using System.Collections;
using Debug = UnityEngine.Debug;
using QuavoToPlay;
using UnityEngine;
using UnityEngine.UI;
using Handlebars;
using System.Collections.Generic;

/**
 * Change the alpha of an image to give it a fade in or out effect
 */
namespace QuavoTo
{
    public class FadeScreenUI : GNUIGameWindow
    {
        public enum FADE_TYPE
        {
            IN,
            OUT,
        }

        public enum FADE_COLOR
        {
            WHITE,
            BLACK,
        }

        public Image fimage;

        #region Public init functions

        public override void Init()
        {
            base.Init();
            // The image stays inactive until a fade starts, so it does not cover the screen.
            fimage.gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            iTween.StopByName("screenFade");
        }

        #endregion

        private void SetAlpha(float alpha)
        {
            Color color = fimage.color;
            color.a = alpha;
            fimage.color = color;
        }

        public void Fade(FADE_TYPE ftype, float ftime = 0.5f, Action onFinish = null, FADE_COLOR fcolor = FADE_COLOR.BLACK)
        {
            fimage.gameObject.SetActive(true);
            fimage.color = fcolor == FADE_COLOR.BLACK ? Color.black : Color.white;
            
            // Stopping a running screenFade tween first keeps two fades from writing alpha at
            // once.
            iTween.StopByName("screenFade");
            Action onComplete = () =>
            {
                if (ftype == FADE_TYPE.IN)
                    fimage.gameObject.SetActive(false);

                if (onFinish != null)
                    onFinish();
            };
            // OUT goes from alpha 0 to 1 and covers the screen; IN goes from 1 to 0 and reveals
            // it.
            float from = ftype == FADE_TYPE.IN ? 1f : 0f;
            float to = ftype == FADE_TYPE.OUT ? 1f : 0f;
            
            SetAlpha(from);
            
            iTween.ValueTo(gameObject, from, to, (float newAlpha) =>
            {
                SetAlpha(newAlpha);
            }, ftime, onComplete, "screenFade");
        }

        public IEnumerator FadeTask(FADE_TYPE ftype, float ftime = 0.5f, FADE_COLOR fcolor = FADE_COLOR.BLACK)
        {
            bool fading = true;
            Fade(ftype, ftime, () =>
            {
                fading = false;
            }, fcolor);

            // Yields one frame at a time until Fade's completion clears the flag.
            while (fading)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Fades to white over 0.15 s, then back in over 0.2 s, and calls onFinish only after both
        /// have finished.
        /// </summary>
        public void Flash(Action onFinish = null)
        {
            Fade(FADE_TYPE.OUT, 0.15f, () => {
                Fade(FADE_TYPE.IN, 0.2f, () => {
                    if(onFinish != null)
                        onFinish();
                    
                }, FADE_COLOR.WHITE);
            }, FADE_COLOR.WHITE);
        }
    }
}
