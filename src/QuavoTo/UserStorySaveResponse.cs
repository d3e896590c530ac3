/*
 * Walks the keys of a story save reply without acting on any of them. Its only effect is that
 * AsDictionary throws when the reply is not a map.
 */
using MsgPack;
using MsgPack.Serialization;


namespace QuavoTo
{
	/// <summary>
	/// ドラマ閲覧状態保存
	/// </summary>
	public class UserStorySaveResponse : ApiResponse
	{
		/// <summary>
		/// 初期化
		/// </summary>
		public UserStorySaveResponse()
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
				var key = d.Key.AsString();
				MessagePackObject value = d.Value;

				switch (key)
				{
					// 今のところエラーが出てないか否かのチェックのみを行っている
				}
			}
		}
	}
}
