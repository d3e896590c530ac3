using System;
using UnityEngine;

namespace QuavoTo
{
	/// <summary>The ad service's offer wall (Ads.OfferWall, a plain stand-in here).</summary>
	public class AdManager : SingletonMonoBehaviour<AdManager>
	{
		/// <summary>Shows the offer wall: onClose runs when the user closes it, onError when it can't show.</summary>
		public void RequestOfferWall(Action onClose, Action onError)
		{
			Ads.OfferWall.Show(onClose, reason =>
			{
				Debug.LogWarning("Offer wall not shown: " + reason);
				onError();
			});
		}
	}
}
