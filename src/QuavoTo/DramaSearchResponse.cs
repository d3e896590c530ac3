/*
 * Converts a drama search reply into a DramaSearchResponse whose DramaList holds
 * SimpleDramaMasterData built from the "020005" entry.
 */
using System;
using System.Collections.Generic;

using MsgPack;
using MsgPack.Serialization;


namespace QuavoTo
{
	/// <summary>
	/// ドラマ情報取得
	/// </summary>
	public class DramaSearchResponse : ApiResponse
	{
		/// <summary>
		/// ドラマのリスト
		/// </summary>
		public List<SimpleDramaMasterData> DramaList { get; set; }

		/// <summary>
		/// 初期化
		/// </summary>
		public DramaSearchResponse()
			: base()
		{

		}

		/// <summary>
		/// パック解除
		/// </summary>
		public static DramaSearchResponse Unpack(MessagePackObject obj)
		{
			DramaSearchResponse result = new DramaSearchResponse();

			var data = obj.AsDictionary();

			foreach (var d in data)
			{
				String key = d.Key.AsString();
				MessagePackObject value = d.Value;

				switch (key)
				{
					// ドラマ検索結果
					case "020005":
						// The value is a list whose first element is itself the list of dramas.
						// Later elements are not read, and an empty outer list makes searchList[0]
						// throw.
						IList<MessagePackObject> searchList = value.AsList();
						// DramaList stays null if the reply has no "020005" key.
						result.DramaList = new List<SimpleDramaMasterData>();

						// ドラマのリストを追加する
						foreach (MessagePackObject drama in searchList[0].AsList())
						{
							SimpleDramaMasterData dramaMasterData = SimpleDramaMasterData.Unpack(drama);
							result.DramaList.Add(dramaMasterData);
						}
						break;
				}
			}

			return result;
		}
	}
}
