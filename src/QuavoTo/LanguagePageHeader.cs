/*
 * Language page header: Init loads each ItemList prefab into AssetItem once, and OnBack returns to
 * the settings screen.
 */
#pragma warning disable 414
using RuntimeEngine;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace QuavoTo
{
	public class LanguagePageHeader : GNUIHeader
	{
		[SerializeField]
		private Transform AssetItem;
		[SerializeField]
		private List<GameObject> ItemList;

		public void OnBack()
		{
			UIManager.ChangeScreen("Prefabs/Screens/SettingScreen");
		}
		
		// override method
		public override void Init ()
		{
			base.Init ();
			
			// The empty check keeps repeated Init calls from adding duplicate items.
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
#pragma warning restore 414
