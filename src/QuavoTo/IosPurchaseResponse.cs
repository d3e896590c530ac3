/*
 * Reads an iOS purchase-completion reply and returns the drama IDs listed under "060005". It
 * matches the Android reader apart from that key.
 */
using System;
using System.Collections.Generic;
using MsgPack;
using MsgPack.Serialization;
using LitJson;

using UnityEngine;

namespace QuavoTo
{
	/// <summary>
	/// iOS購入完了 -  ドラマ閲覧権取得
	/// </summary>
	public class IosPurchaseResponse : ApiResponse
	{
		public IosPurchaseResponse()
			: base()
		{

		}

		/// <summary>
		/// An absent key yields an empty list, and each element must be a MessagePack string.
		/// </summary>
		public static List<string> Unpack(MessagePackObject obj)
		{
			var list = new List<string>();
			MessagePackObjectDictionary data = obj.AsDictionary();
			foreach (KeyValuePair<MessagePackObject, MessagePackObject> d in data)
			{
				String key = d.Key.AsString();
				MessagePackObject value = d.Value;

				switch (key)
				{
					case "060005":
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
