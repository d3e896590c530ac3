using QuavoTo;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GENIUS
{
	/// <summary>Resources paths of the login's windows.</summary>
	public static class WindowName
	{
		public const string LOGIN_LANGUAGE_PAGE = "Prefabs/Windows/LoginLanguagePage";
		public const string LOGIN_LANGUAGE_ROW = "Prefabs/Windows/LanguageRow";
	}

	/// <summary>
	/// The language page: one row a language ("Language&lt;id&gt;"); a click selects it on the server, then the page
	/// hides and onHide runs.
	/// </summary>
	public class LanguagePageWindow : GNUIWindow
	{
		public UnityEvent onHide = new UnityEvent();

		[SerializeField] private Transform m_list;

		public override void Init()
		{
			base.Init();
			gameObject.SetActive(true);
			m_list.DestroyChildren();
			foreach (LanguageMasterData language in MasterDataManager.Instance.LanguageList)
			{
				int languageId = language.LanguageId;
				GameObject row = PrefabManager.LoadPrefab(WindowName.LOGIN_LANGUAGE_ROW, m_list);
				row.name = "Language" + languageId;
				row.GetComponentInChildren<Text>(true).text = language.Title;
				row.GetComponent<Button>().onClick.AddListener(() => Select(languageId));
			}
		}

		private void Select(int languageId)
		{
			GNUIBase loading = GlobalSceneManager.ShowLoading();
			ApiManager.Instance.RequestLanguageSelect(
				languageId,
				() =>
				{
					if (loading != null)
						loading.Hide();
					Hide();
					onHide.Invoke();
				},
				() =>
				{
					if (loading != null)
						loading.Hide();
				});
		}
	}
}
