using System;
using System.Collections;
using System.Collections.Generic;

namespace QuavoTo
{
	/// <summary>
	/// The app's screens and modals outside the game (RuntimeEngine.UIManager under the name the QuavoTo files use);
	/// this part holds what the debug tools call.
	/// </summary>
	public partial class UIManager : RuntimeEngine.UIManager
	{
		/// <summary>The message modal with OK and cancel buttons, each running its action once the modal closes.</summary>
		public static void ShowMessageModal(string message, Action cbOk, Action cbCancel)
		{
			var data = new Dictionary<string, object> { { "message", message }, { "cbOk", cbOk }, { "cbCancel", cbCancel } };
			GameUIManager.ShowModal<ModalConfirm>(ModalName.MODAL_CONFIRM, data, null, true);
		}

		/// <summary>Asks for the user's nickname (cancelable or not) and keeps it; a coroutine that waits until the input closes.</summary>
		public static IEnumerator OpenInputNickName(bool cancelable)
		{
			var data = new Dictionary<string, object>
			{
				{ "cbOk", new Action<string>(name => UserDataManager.Instance.SetCharacterName(name.Trim())) },
				{ "validateFunc", new Func<string, bool>(name => name.Trim().Length > 0) },
				{ "cancelable", cancelable },
			};
			return GameUIManager.OpenInput(data);
		}

		/// <summary>The text input modal: cbOk gets the text once validateFunc accepts it.</summary>
		public static void ShowInputModal(string title, Action<string> cbOk, Func<string, bool> validateFunc)
		{
			var data = new Dictionary<string, object> { { "title", title }, { "cbOk", cbOk }, { "validateFunc", validateFunc } };
			GameUIManager.ShowModal<ModalInput>(ModalName.MODAL_INPUT, data, null, true);
		}
	}
}
