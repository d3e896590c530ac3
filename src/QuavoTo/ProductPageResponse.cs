/*
 * Extracts the drama master record under key "020001" from a product page reply into a
 * ProductPageResponse.
 */
using System;

using MsgPack;
using MsgPack.Serialization;


namespace QuavoTo
{
	/// <summary>
	/// ドラマ情報取得
	/// </summary>
	public class ProductPageResponse : ApiResponse
	{
		/// <summary>
		/// ドラママスタ情報
		/// </summary>
		public DramaMasterData drama { get; set; }

		/// <summary>
		/// 初期化
		/// </summary>
		public ProductPageResponse()
			: base()
		{

		}

		/// <summary>
		/// パック解除
		/// </summary>
		public static ProductPageResponse Unpack(MessagePackObject obj)
		{
			ProductPageResponse result = new ProductPageResponse();

			var data = obj.AsDictionary();

			foreach (var d in data)
			{
				String key = d.Key.AsString();
				MessagePackObject value = d.Value;

				switch (key)
				{
					// ドラマのマスタデータ 
					case "020001":
						// drama stays null when the reply lacks this key, and the default branch
						// ignores every other key.
						result.drama = DramaMasterData.Unpack(value);
						break;

					default:
						break;
				}
			}

			return result;
		}
	}
}
