using UnityEngine.UI;

namespace QuavoTo
{
	/// <summary>The shop header's ruby count (UserStatus.Ruby), kept up to date.</summary>
	public class HeaderRubyItem : GNUIComponent
	{
		void Update()
		{
			var status = UserDataManager.Instance.UserStatus;
			GetComponentInChildren<Text>().text = status != null ? status.Ruby.ToString() : "";
		}
	}

	/// <summary>The shop header's ticket count (UserStatus.TicketNum), kept up to date.</summary>
	public class HeaderTicketItem : GNUIComponent
	{
		void Update()
		{
			var status = UserDataManager.Instance.UserStatus;
			GetComponentInChildren<Text>().text = status != null ? status.TicketNum.ToString() : "";
		}
	}
}
