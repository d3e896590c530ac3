using System;
using UnityEngine;

namespace QuavoTo
{
	/// <summary>
	/// The survey a script asks for: a confirm popup with its title and description; closing it opens the survey
	/// address (param) when there is one.
	/// </summary>
	public static class ModalSurvey
	{
		public static void Show(string title, string description, string param, Action onClose = null)
		{
			GameUIManager.Instance.OpenPopupConfirm(title, description, () =>
			{
				if (!string.IsNullOrEmpty(param))
					Application.OpenURL(param);
				if (onClose != null)
					onClose();
			});
		}
	}
}
