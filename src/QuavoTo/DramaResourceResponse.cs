/*
 * Turns a drama resource reply into a DramaResourceResponse. Its resources list holds one
 * DramaResourceMasterData per element under key "020002".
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
	public class DramaResourceResponse : ApiResponse
	{
		/// <summary>
		/// リソース一覧
		/// </summary>
		public List<DramaResourceMasterData> resources { get; set; }

		/// <summary>
		/// 初期化
		/// </summary>
		public DramaResourceResponse()
			: base()
		{
		}

		/// <summary>
		/// パック解除
		/// </summary>
		public static DramaResourceResponse Unpack(MessagePackObject obj)
		{
			// Keys other than "020002" are ignored.
			DramaResourceResponse result = new DramaResourceResponse();

			var data = obj.AsDictionary();

			foreach (var d in data)
			{
				String key = d.Key.AsString();
				MessagePackObject value = d.Value;

				switch (key)
				{
					// リソース一覧
					case "020002":
						// resources stays null when the key is missing, so callers see null for
						// "no key" and an empty list for "no resources".
						result.resources = new List<DramaResourceMasterData>();

						foreach (MessagePackObject resource in value.AsList())
						{
							result.resources.Add(DramaResourceMasterData.Unpack(resource));
						}
						break;
				}
			}
			return result;
		}
	}
}
