/*
 * Footer bar whose button handlers switch between the top, my-page and shop screens and open the
 * settings modal, and which sets a flag on its animator. Each screen handler passes a FOOTER_STATE
 * to SwitchContent, which maps it to a screen prefab path for UIManager.ChangeScreen.
 */
using UnityEngine;
using RuntimeEngine;

namespace QuavoTo
{
	public class DefaultFooter : GNUIFooter
	{
		private enum FOOTER_STATE
		{
            TOP = 1,
            MYPAGE = 2,
            SHOP = 3,
            SETTING = 4
        }
		
		private Animator animator;
		private Animator Animator
		{
			// The animator reference is resolved through GetComponentCache with the backing field.
			get { return gameObject.GetComponentCache(ref animator); }
		}
				
		public void FooterAnim(bool isFull)
		{
			// With no Animator on the object the call does nothing.
			if (Animator)
			{
				this.Animator.SetBool("footer_full", isFull);				
			}			
		}
				
		public void OnSwitchTop()
		{
			SwitchContent(FOOTER_STATE.TOP);
		}
		
		public void OnSwitchMypage()
		{
			SwitchContent(FOOTER_STATE.MYPAGE);
		}

        public void OnSwitchShop()
        {
            SwitchContent(FOOTER_STATE.SHOP);
        }

        public void OnSwitchSetting()
        {
            // Settings is shown with ShowModal instead of a screen change through SwitchContent.
            UIManager.ShowModal(ModalName.MODAL_SETTING, null, null, true);
        }

        private void SwitchContent(FOOTER_STATE state)
		{
            switch(state)
            {
                case FOOTER_STATE.TOP:
                    UIManager.ChangeScreen("Prefabs/Screens/TopScreen");
                    break;
                case FOOTER_STATE.MYPAGE:
                    UIManager.ChangeScreen("Prefabs/Screens/MyPageScreen");
                    break;
                case FOOTER_STATE.SHOP:
                    UIManager.ChangeScreen("Prefabs/Screens/ShopScreen");
                    break;
                case FOOTER_STATE.SETTING:
                    UIManager.ChangeScreen("Prefabs/Screens/SettingScreen");
                    break;
                default:
                    break;
            }
		}
    }
}
