/*
 * Starts the app: it shows a splash, fades in the menu and then logs in at once with the GGPS
 * login type. After that login, GeniusLogin runs a loop that calls itself until the server user
 * has a language and the matching translation data is loaded; failed requests retry by calling the
 * same method again. The static instance lets these static steps show or hide the language window
 * on the live screen. The screen also registers itself with GlobalSceneManager as the modal
 * interface, handling confirm and loading modals while on screen. Login ends in LoadNextScene,
 * which opens the tutorial when recommended dramas exist and the first scene otherwise.
 */
using System;
using System.Collections.Generic;
using GENIUS;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.SceneManagement;

namespace QuavoTo
{
	public class LoginScreen :GNUIWindow ,GlobalSceneManager.IModalInterface{


		/// <summary>
		/// Set in Awake; the static login methods use it to reach the language window.
		/// </summary>
		public static LoginScreen instance;

		public GameObject m_mainOptions;

		public CanvasGroup m_mainMenuCnvGroup;

		[SerializeField] private Transform m_WindowWrapObj;
		private GNUIBase m_languageWindow;

		[SerializeField] private Transform m_modalObj;
		private GNUIBase m_modal;
		private GNUIBase m_loading;

		private void Awake() 
		{
			instance = this;

			if(m_mainMenuCnvGroup != null)
			{
				// Starts hidden so that the tween in Start can fade it in over one second.
				m_mainMenuCnvGroup.alpha = 0.0f;
			}

			var PrefObj = PrefabManager.LoadPrefab(ENGINE_V1_COMPONENT.SPLASH_SCREEN, transform);
			// As the first child the splash draws behind the other UI under this transform.
			PrefObj.transform.SetSiblingIndex(0);
			transform.Child<Image>("SplashScreen");

			// A portrait config matches the canvas to screen height (1), a landscape config to
			// width (0).
			transform.parent.GetComponent<UnityEngine.UI.CanvasScaler>().matchWidthOrHeight 
				= (GameManager.Instance.individualConfig.isPortrait) ? 1 : 0;
		}

		public void Start()
		{
			Init();

		// Registration must come before SkipLogin, since the login steps show loading views
		// through GlobalSceneManager.
		GlobalSceneManager.RegisterModalInterface(this);
		GNUIManager.InitBaseCourutine(this);


		DeviceUtil.ApplySafeArea(m_modalObj);
		DeviceUtil.ApplySafeArea(m_WindowWrapObj);

		iTween.ValueTo(gameObject,0f,1f,(V)=>
		{
			m_mainMenuCnvGroup.alpha = V;
		}
		,1f);




		SkipLogin();
		}//Start

		public override void Init()
		{
			base.Init();
		}//Init

		public override void ExecuteAfterOneFrame()
		{
			base.ExecuteAfterOneFrame();
		}//ExecuteAfterOneFrame

		void LoadNextScene() {
			if (MasterDataManager.Instance.RecommendDramaList.Count > 0) {
				GlobalSceneManager.LoadTutorialScene();
			} else {
				AppManager.Instance.OpenFirstScene();
			}

		}


		//--------------------------------------
		// MODALS METHODS
		//--------------------------------------

		public void ShowLanguageWindow(System.Action onClose = null)
		{
			if (m_languageWindow == null)
			{
				m_languageWindow = GNUIManager.LoadUIBase(WindowName.LOGIN_LANGUAGE_PAGE,m_WindowWrapObj);
			}

		  // The window is cached, so the listener of an earlier call is replaced by this call's.
		  m_languageWindow.GetComponent<LanguagePageWindow>().onHide.RemoveAllListeners();
		  m_languageWindow.GetComponent<LanguagePageWindow>().onHide.AddListener(()=>{
					if(onClose != null)
					{
						onClose();
					}
			});

			GNUIManager.InitialiseUI(m_languageWindow);
		}

		public void HideLanguageWindow()
		{
			if(m_languageWindow != null)
			{
				m_languageWindow.Hide();
			}
		}

		public void ShowConfirmModal(string message, Action cbOk, bool hideOtherModals = true)
		{
			IDictionary<string, object> param = new Dictionary<string, object> {
			{ "cbOk", cbOk },
			{ "message", message }
		};

			if (m_modal == null) { 
				// The confirm modal is loaded once and reused; each call only passes in a new
				// message and callback.
				m_modal = GNUIManager.LoadUIBase(ModalName.MODAL_CONFIRM, m_modalObj); 
			}

			GNUIManager.InitialiseUI(m_modal, param);
		}

		public void ShowShop(IDictionary<string, object> param)
		{
			
		}//ShowShop

		public GNUIBase ShowLoading(bool hideOtherModals = true)
		{

			// The menu options are hidden whenever a loading view is shown.
			if(m_mainOptions)
			{
				m_mainOptions.SetActive(false);
			}

			IDictionary<string, object> param = new Dictionary<string, object> { };

				m_loading = GNUIManager.LoadUIBase(ModalName.MODAL_LOADING, m_modalObj); 

			GNUIManager.InitialiseUI(m_loading, param);
			return m_loading;
		}//ShowLoading

		public void HideLoading(System.Action onHide = null)
		{
			if (m_loading)
			{
				m_loading.Hide(onHide);
			}else if (onHide != null){
					// Without a loading view the callback still runs, so a caller waiting on the
					// hide is not left stuck.
					onHide();
			}
		}

		//--------------------------------------
		// LOG IN METHODS
		//--------------------------------------

		static void GeniusLogin(System.Action OnFinish)
		{
			// A request is sent to the server when there is no status yet or a language is already
			// set. A status with language id 0 or below goes to language selection.
			if (
				UserDataManager.Instance.UserStatus == null
				|| (
					UserDataManager.Instance.UserStatus != null
					&& UserDataManager.Instance.UserStatus.LanguageId > 0
					)
				)
			{
				ApiManager.Instance.RequestLogin(
					() =>
					{
						if (UserDataManager.Instance.UserStatus.LanguageId == 0)
						{
							// A login that returns without a language calls GeniusLogin again,
							// which then takes the language-selection branch.
							GeniusLogin(OnFinish);
						}
						else
						{
							RequestI18nMaster(OnFinish);
						}
					},
					() =>
					{
						Debug.Log("ApiManager.Instance.RequestLogin.Fail");
						GeniusLogin(OnFinish);
					}
				);
			}
			else
			{
				// All local saves are deleted before a language is chosen.
				GameManager.DeleteAllSaveData();

				ApiManager.Instance.RequestLanguageList(
					() =>
					{
						var idx = 0;
						/// patch logic to only use one language
						if (MasterDataManager.Instance.LanguageList.Count == 1)
						{
							var lang = MasterDataManager.Instance.LanguageList[idx].LanguageId;
							RequestLanguageSelect(lang, OnFinish);
						}
						else if (instance)
						{

							instance.ShowLanguageWindow(() => {
								// Closing the window re-enters GeniusLogin, which chooses the next
								// step again from the user status.
								GeniusLogin(OnFinish);
							});
						}
					},
					() => { GeniusLogin(OnFinish); }
				);
			}
		}

		private static void RequestLanguageSelect(int languageId, System.Action OnFinish)
		{

		var loading =	GlobalSceneManager.ShowLoading();
			ApiManager.Instance.RequestLanguageSelect(
				languageId,
				() =>
				{
						if(loading != null)
						{
							loading.Hide();
						}

						if (instance)
						{
							instance.HideLanguageWindow();
						}

						// On success the flow starts again from GeniusLogin instead of going on to
						// translations directly; on failure the same language id is requested
						// again.
						GeniusLogin(OnFinish);
				},
				() => {
				if(loading != null )
				{
					loading.Hide();
				}
					RequestLanguageSelect(languageId,OnFinish); }
			);
		}

		private static void RequestI18nMaster(System.Action OnFinish = null)
		{
			// A translation table already stored for the language is used without a server
			// request.
			if (MasterDataManager.Instance.LoadLocalI18n(UserDataManager.Instance.UserStatus.LanguageId))
			{

				if (OnFinish != null)
				{
					OnFinish();
				}

			}else{
				ApiManager.Instance.RequestI18nMaster(
					UserDataManager.Instance.UserStatus.LanguageId,
				() =>
				{
					if (OnFinish != null)
					{
						OnFinish();
					}
				},
				() => { RequestI18nMaster(OnFinish); }
				);
			}

		}
		

		//--------------------------------------
		// LOGIN 
		//--------------------------------------
		public void FacebookLogin(Action<bool> OnFinish)
		{
			LoginManager.FacebookLogin(OnFinish);
		}

		public void BTN_FBLogin()
		{
		}

		public void BTN_SkipLogin()
		{
			SkipLogin();
		}

	 private void SkipLogin()
	 {
			 if(m_mainOptions)
			 {
				 m_mainOptions.SetActive(false);
			 }

			var loginVal = LoginManager.LoginType.NONE;

			// The login type is always GGPS; the NONE value set above is overwritten.
			loginVal = LoginManager.LoginType.GGPS;

			LoginManager.Instance.Login(
				loginVal,
				() =>
				{
					GeniusLogin(() => {LoadNextScene();});
				}
			);
	 }

	}//LoginScreen

}//QuavoTo
