using System.Collections.Generic;

namespace QuavoTo
{
	/// <summary>The footer's Shop screen: it opens the shop on the rubies tab.</summary>
	public class ShopScreen : GNUIWindow
	{
		public override void Init()
		{
			base.Init();
			GlobalSceneManager.ShowShop(new Dictionary<string, object> { { "tab", "ruby" } });
		}
	}
}
