/*
 * Forwards the "050001" user status entry of a reply to UserDataManager and returns nothing.
 */
using System;

using MsgPack;
using MsgPack.Serialization;


namespace QuavoTo
{
	/// <summary>
	/// ユーザステータス
	/// </summary>
	public class UserStatusResponse : ApiResponse
	{
		/// <summary>
		/// 初期化
		/// </summary>
		public UserStatusResponse()
			: base()
		{

		}

		/// <summary>
		/// パック解除 現状フィールドにセットするだけで結果を返却しない
		/// </summary>
		public static void Unpack(MessagePackObject obj)
		{
			var data = obj.AsDictionary();

			foreach (var d in data)
			{
				String key = d.Key.AsString();
				MessagePackObject value = d.Value;

				switch (key)
				{
					// ユーザステータス データを更新
					case "050001":
						// LoginResponse passes the same key to the same handler, so both replies
						// update user status in the same way.
						UserDataManager.Instance.ResponseUserStatusRequest(value);
						break;
				}
			}
		}
	}
}
