/*
 * One shared shop header that moves between containers. Show creates it, re-shows a hidden one, or
 * pushes its current parent onto ParentTree before moving it; Close pops back to the last pushed
 * parent, or hides the header when the stack is empty.
 */
using UnityEngine;
using System.Collections.Generic;
using RuntimeEngine;

namespace QuavoTo
{
	public class ShopHeader : GNUIHeader
	{
		/// <summary>
		/// The one header, set in Awake; Show and Close move it.
		/// </summary>
		public static ShopHeader Instance;

		private const string SHOP_HEADER_CONTENT = "ShopHeaderContent";

		[SerializeField]
		private Transform ShopHeaderContent;
		
		public static List<Transform> ParentTree = new List<Transform>();

		void Awake()
		{
			Instance = this;
		}
		
		// override method
		public override void Init()
		{
			base.Init ();
			
			// Init builds the ruby and ticket items inside the ShopHeaderContent child.
			ShopHeaderContent = transform.Child(SHOP_HEADER_CONTENT, true);
			GNUIManager.LoadUIBase<HeaderRubyItem>(ENGINE_V1_COMPONENT.SHOP_HEADER_RUBY_ITEM, ShopHeaderContent);
			GNUIManager.LoadUIBase<HeaderTicketItem>(ENGINE_V1_COMPONENT.SHOP_HEADER_TICKET_ITEM, ShopHeaderContent);
		}
		
		private static void Hide()
		{
			if(Instance)
				Instance.HideImmediately ();
		}

		public static void Show(Transform container)
		{
			if (!Instance)
			{
				GNUIManager.LoadUIBase<ShopHeader>(ENGINE_V1_COMPONENT.SHOP_HEADER, container);
			}
			else if (!Instance.gameObject.activeSelf)
			{
				// A header that Close hid shows again in the new container.
				Instance.transform.parent = container;
				Instance.gameObject.SetActive(true);
			}
			else 
			{
				ParentTree.Add (Instance.transform.parent);
				Instance.transform.parent = container;
			}
		}

		public static void Close()
		{
			if (ParentTree.Count == 0)
			{
				Hide ();
			}
			else 
			{
				// Example: Show(A) creates the header, Show(B) pushes A, the first Close returns
				// it to A and the second hides it.
				var container = ParentTree [ParentTree.Count - 1];
				Instance.transform.parent = container;
				ParentTree.Remove (container);
			}
		}
	}
}
