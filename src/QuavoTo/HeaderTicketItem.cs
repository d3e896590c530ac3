using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
	/// <summary>The shop header's ticket balance; it follows the user's status every frame once that is loaded.</summary>
	public class HeaderTicketItem : GNUIComponent
	{
		[SerializeField] private Text m_Num;

		private void Update()
		{
			if (UserDataManager.Instance.UserStatus != null)
			{
				m_Num.text = UserDataManager.Instance.UserStatus.TicketNum.ToString();
			}
		}
	}
}
