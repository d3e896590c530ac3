using System;
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
	/// <summary>
	/// The game server's address, and the sign-in (010000) that gives this client its access token.
	/// </summary>
	public class NetworkManager : SingletonMonoBehaviour<NetworkManager>
	{
		/// <summary>Setting: the game server's base address (the player points it at its server stand-in).</summary>
		public static string ServerUrl = "http://127.0.0.1:18080/";

		public string AccessToken { get; private set; }

		public void OauthRequest(Action onSuccess, Action onFailed)
		{
			ApiManager.Instance.Request(new ApiRequest().Add("010000"), obj =>
			{
				AccessToken = obj.AsDictionary()["010000"].AsDictionary()["token"].AsString();
			}, onSuccess, onFailed);
		}
	}
}
