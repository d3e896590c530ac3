// Plain stand-in of the ad service's offer wall: showing it prints a line and it is closed at once, with no offers
// completed and nothing earned; no ad network is reached.
using System;
using UnityEngine;

namespace Ads
{
	public static class OfferWall
	{
		/// <summary>Shows the offer wall; onDismissed runs when it closes, onFailed (with the reason) when it can't show.</summary>
		public static void Show(Action onDismissed, Action<string> onFailed)
		{
			Debug.Log("ads: offer wall shown and closed (no offers here)");
			onDismissed();
		}
	}
}
