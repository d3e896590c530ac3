/*
 * Extracts a store URL from the "010003" entry of a reply. That entry is itself a map, and its
 * "url" field supplies the string.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using MsgPack;
using MsgPack.Serialization;


namespace QuavoTo
{
	/// <summary>
	/// URL取得
	/// </summary>
	public class StoreUrlResponse : ApiResponse
	{
		public string url;
		/// <summary>
		/// 初期化
		/// </summary>
		public StoreUrlResponse()
			: base()
		{

		}

		/// <summary>
		/// パック解除
		/// </summary>
		public static StoreUrlResponse Unpack(MessagePackObject obj)
		{
			StoreUrlResponse result = new StoreUrlResponse();

			var data = obj.AsDictionary();
			// Starting from the empty string means callers get "" rather than null when the key or
			// the field is absent.
			result.url = string.Empty;

			UnityEngine.Debug.Log("<color=orange>Received shop keys: " + string.Join(",", data.Select(k => k.Key.ToString()).ToArray()) + "</color>");
			foreach (var d in data)
			{
				String key = d.Key.AsString();
				
				switch (key)
				{
					// 購入リクエスト
					case "010003":
						var items = d.Value;
						foreach (KeyValuePair<MessagePackObject, MessagePackObject> item in items.AsDictionary())
						{
							// The string "url" is converted to a MessagePackObject for the
							// comparison, and other inner fields are ignored.
							if (item.Key == "url")
							{
								result.url = item.Value.AsString();
							}
						}
						break;
				}
			}

			return result;
		}

	}
}
