/*
 * Builds a UI from a prefab's naming conventions and runs fade transitions between its screens.
 * Remap must run first: it walks Prefab's descendants, treats direct children of the Portrait and
 * Landscape containers as screens, sorts the rest into buttons, inputs and labels by name prefix,
 * and wires every button to onButtonClick. A click then opens a URL, changes screen or invokes a
 * method, decoded from the button's name. ScreenChange fades the current screen out and the target
 * in; InputEnabled is false from its start until the fade-in ends, so clicks are dropped
 * meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RuntimeEngine;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
	public class DynamicUIBase : GNUIWindow
	{
		private const string ButtonPrefix = "Btn";
		private const string UrlPrefix = "Url:";
		private const string LabelPrefix = "Lbl";
		private const string InputPrefix = "Inp";
		private const string TransitionPrefix = "Go";

		internal List<Transform> Elements = new List<Transform>();
		internal List<CanvasRenderer> Screens = new List<CanvasRenderer>();
		internal List<Button> Buttons = new List<Button>();
		internal List<InputField> TextInputs = new List<InputField>();
		internal List<Text> Labels = new List<Text>();

		internal bool InputEnabled = false;

		public Transform Prefab;
		public Transform PortraitCont;
		public Transform LandscapeCont;
		public CanvasRenderer LastScreen;
		public CanvasRenderer ActualScreen;
		
		private CanvasRenderer GetScreen(string ScreenName)
		{
			return Screens.Find(s => s.transform.name == ScreenName);
		}

		internal void ScreenFade(string Name, bool FadeIn, Action onComplete = null)
		{
			var screen = GetScreen(Name);
			// The screen is activated first so a fade-in is visible; the fade-out caller
			// deactivates it afterwards.
			screen.gameObject.SetActive(true);

			var cg = screen.GetComponent<CanvasGroup>();
			cg.alpha = FadeIn ? 0 : 1;

			iTween.ValueTo(gameObject, cg.alpha, FadeIn ? 1 : 0, (v) =>cg.alpha = v, 0.25f, onComplete);
		}
		
		public virtual void ScreenChange(string ScreenName)
		{
			Debug.Log("ScreenChange:" + ScreenName);
			InputEnabled = false;
			
			var screen = GetScreen(ScreenName);
			// An unknown name returns here with InputEnabled left false.
			if (screen == null)
			{
				//error
				return;
			}
			
			Action onFadeOut = () =>
			{
				// ActualScreen still holds the old screen here; it becomes the new one only when
				// the fade-in ends.
				LastScreen = ActualScreen;
				ScreenFade(ScreenName, true, () =>
				{
					ActualScreen = screen;
					InputEnabled = true;
				});
			};

			if (ActualScreen)
			{
				ScreenFade(ActualScreen.transform.name, false, () =>
				{
					ActualScreen.gameObject.SetActive(false);
					onFadeOut();
				});
			}
			else
			{
				onFadeOut();
			}
			
		}

				
		private void onButtonClick(Button btn)
		{
			if (!InputEnabled)
			{
				return;
			}
			iTween.PunchScale(btn.gameObject, new Vector3(0.2f, 0.1f, 0), 0.4f);
			
			// Example: a button named BtnGoMenu yields GoMenu and calls ScreenChange("Menu");
			// BtnPlay yields Play, which Invoke calls on this component by name.
			var method = btn.transform.name.Substring(ButtonPrefix.Length);
		
			if (method.Left(UrlPrefix.Length) == UrlPrefix)
			{
				Application.OpenURL(method.Substring(UrlPrefix.Length));
			}
			else if (method.Left(TransitionPrefix.Length) == TransitionPrefix)
			{
				var ScreenName = method.Substring(TransitionPrefix.Length);
				ScreenChange(ScreenName);
			}
			else
			{
				Invoke(method, 0f);
			}
			
		}

		public void ClearMapping()
		{
			Screens.Clear();
			Buttons.Clear();
			TextInputs.Clear();
			Labels.Clear();
		}
		
		public virtual void Remap()
		{
			ClearMapping();
			
			PortraitCont = Prefab.Find("Portrait");
			LandscapeCont = Prefab.Find("Landscape");
			
			// Passing true includes inactive children; the root itself is dropped.
			Elements = Prefab.gameObject.GetComponentsInChildren<Transform>(true).Where(e => e != Prefab).ToList();
			
			Elements.ForEach(e =>
			{
				//ScreenHolders
				if (e.transform.parent == PortraitCont || e.transform.parent == LandscapeCont)
				{
					Screens.Add(e.GetComponent<CanvasRenderer>());
				}
				else
				{
					//CUI Mappings
					var Type = e.transform.name.Left(3);
					switch (Type)
					{
						case ButtonPrefix:
							Buttons.Add(e.GetComponent<Button>());
							break;
						case InputPrefix:
							TextInputs.Add(e.GetComponent<InputField>());
							break;
						case LabelPrefix:
							Labels.Add(e.GetComponent<Text>());
							break;
					}
				}
			});
			
			// add UI controls to events
			Screens.ForEach(s =>
			{
				// ScreenFade reads this CanvasGroup's alpha, so screens need it before any
				// transition.
				s.gameObject.AddComponent<CanvasGroup>();
			});
			
			Buttons.ForEach(b =>
			{
				// Remapping the same prefab replaces the click handler rather than adding another.
				b.onClick.RemoveAllListeners();
				b.onClick.AddListener(() => onButtonClick(b));
			});
		}

		internal System.Collections.IEnumerator Delay(Action onFinish, float seconds)
		{
			// Runs only when started as a coroutine; onFinish fires after the given seconds.
			yield return new WaitForSeconds(seconds);
			onFinish.Invoke ();
		}
	}
}
