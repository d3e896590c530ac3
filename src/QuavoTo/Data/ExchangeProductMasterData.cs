using MsgPack;

namespace QuavoTo
{
	/// <summary>
	/// A product bought with points: a positional list [id, asset_group_id, title, description, num, price], like
	/// ShopProductMasterData. Num is how many of the asset group it gives, Price how many points it costs.
	/// </summary>
	public class ExchangeProductMasterData
	{
		public int ExchangeProductId { get; set; }
		public int AssetGroupId { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public int Num { get; set; }
		public int Price { get; set; }

		public static ExchangeProductMasterData Unpack(MessagePackObject obj)
		{
			var values = obj.AsList();
			return new ExchangeProductMasterData
			{
				ExchangeProductId = values[0].AsInt32(),
				AssetGroupId = values[1].AsInt32(),
				Title = values[2].AsString(),
				Description = values[3].AsString(),
				Num = values[4].AsInt32(),
				Price = values[5].AsInt32(),
			};
		}
	}
}
