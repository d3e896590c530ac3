/*
 * Parses a dummy purchase-completion reply only to walk its keys. The returned object carries no
 * data.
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
	/// ダミー購入完了
	/// </summary>
	public class DummyPurchaseResponse : ApiResponse
	{
		public DummyPurchaseResponse()
			: base()
		{

		}

		public static DummyPurchaseResponse Unpack(MessagePackObject obj)
		{
			DummyPurchaseResponse result = new DummyPurchaseResponse();
			MessagePackObjectDictionary data = obj.AsDictionary();
			foreach (KeyValuePair<MessagePackObject, MessagePackObject> d in data)
			{
				String key = d.Key.AsString();
				MessagePackObject value = d.Value;

				switch (key)
				{
					// The "060003" key is recognised, but its value is not read, so every reply
					// yields the same empty result.
					case "060003":
						{
							break;
						}
				}
			}
			return result;
		}
	}
}
