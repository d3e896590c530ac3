/*
 * Loads product records from the "080001" entry into two places: MasterDataManager receives the
 * product definitions, and UserDataManager receives a count per product ID.
 */
using System.Linq;

using MsgPack;
using MsgPack.Serialization;


namespace QuavoTo
{
	/// <summary>
	/// リモート 購入商品の在庫数取得
	/// </summary>
	public class LocalProductsResponse : ApiResponse
	{
		/// <summary>
		/// 初期化
		/// </summary>
		public LocalProductsResponse()
			: base()
		{
		}

		/// <summary>
		/// パック解除
		/// </summary>
		public static void Unpack(MessagePackObject obj)
		{
			var data = obj.AsDictionary();

			var userData = data.FirstOrDefault(D => D.Key == "080001");
			var tempProducts = userData.Value.AsList();

			tempProducts.ToList().ForEach(ob =>
				{
					var d = LocalProductMasterData.Unpack(ob);
					// The count is the ninth field (index 8) of each raw record. Assigning by ID
					// overwrites any earlier entry for the same product.
					int num = ob.AsList()[8].AsInt32();
					UserDataManager.Instance.LocalProducts[d.ID] = num;

					MasterDataManager.Instance.LocalProducts[d.ID] = d;
				}
			);
		}
	}
}
