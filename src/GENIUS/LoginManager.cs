using System;
using QuavoTo;
using UnityEngine;

namespace GENIUS
{
	/// <summary>
	/// Signs the player in to a platform account (through SignInService) before the game server's login.
	/// </summary>
	public class LoginManager : SingletonMonoBehaviour<LoginManager>
	{
		public enum LoginType { NONE, GGPS, FACEBOOK }

		/// <summary>Signs in with that service (none for NONE), then calls onFinish whatever the answer.</summary>
		public void Login(LoginType type, Action onFinish)
		{
			if (type == LoginType.NONE)
			{
				onFinish?.Invoke();
				return;
			}
			SignInService.SignIn(type.ToString(), success =>
			{
				Debug.Log("Sign-in " + type + (success ? " succeeded" : " failed"));
				onFinish?.Invoke();
			});
		}

		public static void FacebookLogin(Action<bool> onFinish)
		{
			SignInService.SignIn(LoginType.FACEBOOK.ToString(), onFinish);
		}
	}
}
