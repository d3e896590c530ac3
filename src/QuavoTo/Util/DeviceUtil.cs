using UnityEngine;

namespace QuavoTo
{
	public static partial class DeviceUtil
	{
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
