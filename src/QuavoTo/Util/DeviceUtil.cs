using GENIUS;
using UnityEngine;

namespace QuavoTo
{
	/// <summary>What the app reads from the device it runs on.</summary>
	public static class DeviceUtil
	{
		/// <summary>The app's package name: the one the standalone config names, else the application's identifier.</summary>
		public static string GetPakcageName()
		{
			StandaloneConfigAsset config = GameManager.Instance.individualConfig;
			return config != null && !string.IsNullOrEmpty(config.packageName) ? config.packageName : Application.identifier;
		}

		/// <summary>Fits a UI rectangle to the screen's safe area (the part free of notches and rounded corners).</summary>
		public static void ApplySafeArea(Transform target)
		{
			var rect = target as RectTransform;
			if (rect == null)
				return;
			Rect safe = Screen.safeArea;
			rect.anchorMin = new Vector2(safe.x / Screen.width, safe.y / Screen.height);
			rect.anchorMax = new Vector2(safe.xMax / Screen.width, safe.yMax / Screen.height);
		}

		/// <summary>Opens the app's store page, at the address the store address reply (010003) gives.</summary>
		public static void OpenStoreUrl()
		{
			string url = null;
			ApiManager.Instance.Request(new ApiRequest().Add("010003"), obj => url = StoreUrlResponse.Unpack(obj).url, () =>
			{
				if (!string.IsNullOrEmpty(url))
					Application.OpenURL(url);
			}, null);
		}
	}
}
