using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
	/// <summary>
	/// A shop row (Data "ShopProductMasterData", "onActivity"): the product's title, amount, bonus and price. Buy
	/// purchases it through the app store and then runs "onActivity"; a purchase that is not made tells the user so.
	/// </summary>
	public class ShopProductItem : GNUIComponent
	{
		[SerializeField] private Text m_Title;
		[SerializeField] private Text m_Num;
		[SerializeField] private Text m_Bonus;
		[SerializeField] private Text m_Price;

		private ShopProductMasterData Product
		{
			get { return (ShopProductMasterData)Data[nameof(ShopProductMasterData)]; }
		}

		public override void Init()
		{
			base.Init();
			m_Title.text = Product.Title;
			m_Num.text = Product.Num.ToString();
			m_Bonus.text = "+" + Product.Bonus;
			m_Bonus.gameObject.SetActive(Product.Bonus > 0);
			m_Price.text = Product.Price;
		}

		public void OnBuy()
		{
			PurchaseManager.Instance.Purchase(Product.Sku, () =>
			{
				object onActivity;
				if (Data.TryGetValue("onActivity", out onActivity))
				{
					((Action)onActivity)();
				}
			}, () => GlobalSceneManager.ShowConfirmModal(MasterDataManager.Instance.I18N("PURCHASE_FAILED"), null, false));
		}
	}
}
