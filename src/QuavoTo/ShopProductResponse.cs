/*
 * Builds a ShopProductResponse from a shop reply. Purchasable products come from "060001" and
 * exchangeable products from "060002", each converted with its master data Unpack method. The
 * received key names are logged before parsing.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using MsgPack;
using MsgPack.Serialization;


namespace QuavoTo
{
	/// <summary>
	/// リモート 購入商品リストへのレスポンス
	/// </summary>
	public class ShopProductResponse : ApiResponse
	{
		/// <summary>
		/// 実行状態
		/// </summary>
		public int status { get; set; }

		/// <summary>
		/// リモート商品情報
		/// </summary>
		public List<ShopProductMasterData> ProductList { get; set; }

		/// <summary>
		/// リモート交換商品情報
		/// </summary>
		public List<ExchangeProductMasterData> ExchangeProductList { get; set; }

		/// <summary>
		/// 初期化
		/// </summary>
		public ShopProductResponse()
			: base()
		{

		}

		/// <summary>
		/// パック解除
		/// </summary>
		public static ShopProductResponse Unpack(MessagePackObject obj)
		{
			// status is not assigned here and stays 0. Either list stays null when its key is
			// missing.
			ShopProductResponse result = new ShopProductResponse();

			var data = obj.AsDictionary();
			UnityEngine.Debug.Log("<color=orange>Received shop keys: " + string.Join(",", data.Select(k => k.Key.ToString()).ToArray()) + "</color>");
			foreach (var d in data)
			{
				String key = d.Key.AsString();
				MessagePackObject value = d.Value;

				switch (key)
				{
					// 購入リクエスト
					case "060001":
						// Each element goes straight to ShopProductMasterData.Unpack as a method
						// group, giving one product per element in reply order.
						result.ProductList = value.AsList().Select(ShopProductMasterData.Unpack).ToList();
						break;

					// 交換リクエスト
					case "060002":
						result.ExchangeProductList = value.AsList().Select(ExchangeProductMasterData.Unpack).ToList();
						break;
				}
			}

			return result;
		}

	}
}
