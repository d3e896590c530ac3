using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
	/// <summary>
	/// An exchange row (Data "ExchangeProductMasterData"): the product's title, the amount it gives and its price in
	/// points. It has no action: the server offers no exchange call.
	/// </summary>
	public class ExchangeProductItem : GNUIComponent
	{
		[SerializeField] private Text m_Title;
		[SerializeField] private Text m_Num;
		[SerializeField] private Text m_Price;

		public override void Init()
		{
			base.Init();
			ExchangeProductMasterData product = (ExchangeProductMasterData)Data[nameof(ExchangeProductMasterData)];
			m_Title.text = product.Title;
			m_Num.text = product.Num.ToString();
			m_Price.text = product.Price.ToString();
		}
	}
}
