/*
 * Top page header: Init fills an empty AssetItem with each ItemList prefab and tints the header
 * Image in dev mode; OnSearch switches to the search screen.
 */
using System.Collections.Generic;
using RuntimeEngine;
using UnityEngine;
using UnityEngine.UI;


namespace QuavoTo
{
	public class TopPageHeader : GNUIHeader
	{
		[SerializeField]
		private Transform AssetItem;
		[SerializeField]
		private List<GameObject> ItemList;
		
		public void OnSearch()
		{
			UIManager.ChangeScreen("Prefabs/Screens/SearchScreen");
		}

		// override method
		public override void Init ()
		{
			base.Init ();
			
			// Filling only when empty keeps repeated Init calls from duplicating items.
			if(AssetItem.childCount == 0)
			{
				foreach(var AssetItemPrefab in ItemList)
				{
					GNUIManager.LoadUIBase(AssetItemPrefab, AssetItem);
				}
			}

			if (UserDataManager.Instance.UseDev)
			{
				var ObjImage = transform.Find ("Image").gameObject;
				if (ObjImage != null) {
					var imgHeader = ObjImage.GetComponent<Image> ();
					imgHeader.color = new Color32 (144, 175, 196, 255);  // Hex = 90AFC4
				}
			}
		}
	}
}
