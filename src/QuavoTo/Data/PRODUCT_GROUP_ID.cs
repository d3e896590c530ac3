namespace QuavoTo
{
	/// <summary>The asset group a product gives (AssetGroupId of the shop and exchange products).</summary>
	public static class PRODUCT_GROUP_ID
	{
		public const int RUBY = 1;
		public const int TICKET = 2;
		public const int COIN = 3;
	}
}
