/*
 * Reads an Android purchase-completion reply and returns the drama IDs listed under its "060006"
 * key.
 */
using System.Collections.Generic;
using MsgPack;
using MsgPack.Serialization;
using LitJson;

using UnityEngine;


namespace QuavoTo
{
	/// <summary>
	/// アンドロイド購入完了 -  ドラマ閲覧権取得
	/// </summary>
	public class AndroidPurchaseResponse : ApiResponse
	{
		public AndroidPurchaseResponse()
			: base()
		{

		}

		/// <summary>
		/// Returns an empty list if that key is absent, and other keys are ignored. Each element
		/// must be a MessagePack string for AsString to succeed.
		/// </summary>
		public static List<string> Unpack(MessagePackObject obj)
		{
			var list = new List<string>();
			var data = obj.AsDictionary();
			foreach (var d in data)
			{
				var key = d.Key.AsString();
				var value = d.Value;

				switch (key)
				{
					case "060006":
						{
							foreach (var jsonItem in value.AsList())
							{
								string dramaId = jsonItem.AsString();
								list.Add(dramaId);
							}
							break;
						}
				}
			}
			return list;
		}
	}
}
