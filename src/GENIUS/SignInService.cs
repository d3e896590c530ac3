// Plain stand-in of the platform sign-in services (Google Play Games, Facebook): every sign-in succeeds at once with a
// local account; nothing is sent anywhere.
using System;
using UnityEngine;

namespace GENIUS
{
	public static class SignInService
	{
		public static void SignIn(string service, Action<bool> onFinish)
		{
			Debug.Log("Signed in to " + service + " as the local account (stand-in)");
			onFinish?.Invoke(true);
		}
	}
}
