/*
 * Settings page header that fills an empty AssetItem with its ItemList prefabs in Init; OnBack
 * returns to the top screen.
 */
using RuntimeEngine;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{

	public class SettingPageHeader : GNUIHeader
	{
		[SerializeField]
		private Transform AssetItem;
		[SerializeField]
		private List<GameObject> ItemList;

		public void OnBack()
		{
			UIManager.ChangeScreen("Prefabs/Screens/TopScreen");
		}
		
		// override method
		public override void Init ()
		{
			base.Init ();
			
			// The empty check prevents duplicate items on repeated Init.
			if(AssetItem.childCount == 0)
			{
				foreach(var AssetItemPrefab in ItemList)
				{
					GNUIManager.LoadUIBase(AssetItemPrefab, AssetItem);
				}
			}
		}
	}
}
