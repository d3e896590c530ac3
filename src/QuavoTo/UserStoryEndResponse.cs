/*
 * Handles the reply to finishing an episode by passing the "050017" reward entry to
 * UserDataManager.ResponseEpisodeBonus.
 */
using System;

using MsgPack;
using MsgPack.Serialization;


namespace QuavoTo
{
	/// <summary>
	/// ドラマ閲覧終了
	/// </summary>
	public class UserStoryEndResponse : ApiResponse
	{
		/// <summary>
		/// 初期化
		/// </summary>
		public UserStoryEndResponse()
			: base()
		{

		}

		/// <summary>
		/// パック解除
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
					// 獲得ユーザ報酬
					case "050017":
						// Other keys are ignored, and a reply without "050017" changes no state.
						UserDataManager.Instance.ResponseEpisodeBonus(value);
						break;
				}
			}
		}
	}
}
