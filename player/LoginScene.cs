// The host's part of the login scene: the LoginScreen window under a UI canvas, built in code.
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo.Player
{
	public static class LoginScene
	{
		/// <summary>The managers (once) and Canvas/LoginScreen with its main options, window and modal layers.</summary>
		public static void Build()
		{
			Scenes.Managers();
			var canvas = new GameObject("Canvas");
			Scenes.AddTouchParticles(canvas);
			canvas.AddComponent<CanvasScaler>();
			// Inactive while its fields are set, as a scene file sets them before Awake.
			var login = Child(canvas.transform, "LoginScreen");
			login.SetActive(false);
			var screen = login.AddComponent<LoginScreen>();
			screen.m_mainMenuCnvGroup = login.AddComponent<CanvasGroup>();
			screen.m_mainOptions = Child(login.transform, "MainOptions");
			var skip = Child(screen.m_mainOptions.transform, "BtnSkipLogin").AddComponent<Button>();
			skip.onClick.AddListener(screen.BTN_SkipLogin);
			Set(screen, "m_WindowWrapObj", Child(login.transform, "Windows").transform);
			Set(screen, "m_modalObj", Child(login.transform, "Modals").transform);
			login.SetActive(true);
		}

		static GameObject Child(Transform parent, string name)
		{
			var go = new GameObject(name);
			go.AddComponent<RectTransform>();
			go.transform.SetParent(parent, false);
			return go;
		}

		/// <summary>A serialized field, as the scene file would set it.</summary>
		static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
		}
	}
}
