/*
 * Drives the standalone main menu: it trims the offered window resolutions to the monitor, plays
 * an optional intro movie once per run, then shows the main menu with background music. Init must
 * run after the inherited setup because it loads the menu prefab and calls Remap, which finds the
 * input fields, dropdowns and toggle inside that prefab. Other handlers use those references
 * later: SetResolution indexes ScreenResolutions with the dropdown value, and SaveSettings reads
 * NickNameInput. Update polls input every frame so a key press can skip the intro or leave the
 * title screen. Game start goes through the master data of the drama that matches the package
 * name, always using its first episode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GENIUS;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace QuavoTo
{
    public class IndividualScreen : DynamicUIBase
    {
        public enum TextSize
        {
            Normal,
            Big
        }

        public enum ShopType
        {
            Ruby,
            Ticket
        }

        private const string MAIN_MENU_SCREEN = "MainMenu";
        private const string TITLE_SCREEN = "Title";

        private Camera UICamera;

        public InputField NickNameInput;
        public InputField FirstNameInput;
        public InputField LastNameInput;
        private VideoPlayer videoPlayer;
        private VideoPlayer.EventHandler onIntroMovEnds;
        private Dropdown LangsDropDown;
        private Dropdown ResolutionsDropDown;
        /// <summary>
        /// Candidate window sizes, smallest first; Awake removes entries larger than the monitor,
        /// so the first remaining entry is the smallest that fits.
        /// </summary>
        public List<Vector2> ScreenResolutions = new List<Vector2> {
            new Vector2(1024, 576),
            new Vector2(1152, 648),
            new Vector2(1280, 720),
            new Vector2(1366, 768),
            new Vector2(1600, 900),
            new Vector2(1920, 1080),
            new Vector2(2560, 1440),
            new Vector2(3840, 2160),
        };

        /// <summary>
        /// Static, so the intro plays only on the first Init in a run of the app, even if this
        /// screen is created again.
        /// </summary>
        static bool introPlayed = false;

        public StandaloneConfigAsset config
        {
            get { return GameManager.Instance.individualConfig; }
        }

        public void Awake()
        {
            Vector2 maxSize = new Vector2(Screen.currentResolution.width, Screen.currentResolution.height);
            // Iterates a copy so removal from the live list is allowed. On a 1920x1080 monitor the
            // first six entries (1024x576 up to 1920x1080) remain; an entry is dropped if either
            // its width or its height is too large.
            ScreenResolutions.ToList().ForEachWithIndex((R, idx) => { if (R.x > maxSize.x || R.y > maxSize.y) { ScreenResolutions.Remove(R); } });
            var DefaultRes = ScreenResolutions.FirstOrDefault();
            // Only a window already larger than the monitor is resized, and then to the smallest
            // remaining size, in windowed mode.
            if (Screen.width > maxSize.x || Screen.height > maxSize.y) { Screen.SetResolution(Convert.ToInt32(DefaultRes.x), Convert.ToInt32(DefaultRes.y), false); }
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        public override void Init()
        {
            base.Init();

            Screen.orientation = config.isPortrait ? ScreenOrientation.Portrait : ScreenOrientation.Landscape;

            UICamera = UIManager.Instance.UICamera;
            UICamera.backgroundColor = Color.black;
            // The prefab must be loaded before the lookups below and before ScreenChange, which
            // work on its children.
            LoadMenuPrefab();
            Action NextScene = () =>
            {
                introPlayed = true;
                ScreenChange(MAIN_MENU_SCREEN);
                PlayBGM();
            };
            transform.Child("TextSizeSetting").Child<Text>("context").text = MasterDataManager.Instance.I18N("TEXT_SIZE_EXAMPLE");
            // The intro is skipped when it has already played or no movie is configured; in both
            // cases the menu opens at once.
            if (!introPlayed && !string.IsNullOrEmpty(config.introMovie))
            {
                PlayVideo(config.introMovie, NextScene);
            }
            else
            {
                NextScene();
            }
        }

        public void PlayBGM()
        {
            if (string.IsNullOrEmpty(config.bgmMenu))
            {
                return;
            }
            AudioClip bgm = Resources.Load(config.bgmMenu) as AudioClip;
            // The "MainMenuBGM" key is the one that ToggleBgm later uses to change this track's
            // volume.
            AudioManager.Play(bgm, "MainMenuBGM", AudioManager.PlayMode.REPEAT, AudioGroup.GroupType.BGM);
        }

        private void ToggleBgm(bool isOn)
        {
            if (string.IsNullOrEmpty(config.bgmMenu))
            {
                return;
            }

            var BGMVolume = AudioManager.GetVolume("MainMenuBGM");

            // Muting sets the volume to 0 instead of stopping the track, so turning the toggle
            // back on resumes at volume 1 without reloading the clip.
            AudioManager.SetVolume("MainMenuBGM", AudioGroup.GroupType.BGM, isOn ? 1 : 0);
        }

        private void InputHandler()
        {
            // Skip intro Movie
            if (videoPlayer && videoPlayer.isPlaying && Input.anyKeyDown)
            {
                videoPlayer.Stop();
                // Stop does not reach the loop point, so the end handler is called by hand to
                // destroy the player and move on to the menu.
                onIntroMovEnds(videoPlayer);
            }
            // Go to menu
            else if (ActualScreen && ActualScreen.transform.name == TITLE_SCREEN && InputEnabled && Input.anyKeyDown)
            {
                ScreenChange(MAIN_MENU_SCREEN);
            }
            else if (Input.GetKeyDown(KeyCode.H))
            {
                var separator = ",";
                List<LanguageMasterData> langs = MasterDataManager.Instance.LanguageList;
                // Logs every language as "id title", with the pairs joined by commas.
                Debug.Log(String.Join(separator, langs.Select(d => d.LanguageId + " " + d.Title).ToArray()));
            }
        }

        public void LoadMenuPrefab()
        {
            // Prefab and the Remap lookups that follow refer to this loaded main-menu instance.
            Prefab = PrefabManager.LoadPrefab(ENGINE_V1_COMPONENT.INDIVIDUAL_MAIN_MENU, transform).transform;
            Remap();
            SetOrientation(config.isPortrait);
        }

        public override void ScreenChange(string ScreenName)
        {
            base.ScreenChange(ScreenName);
            if (ScreenName == MAIN_MENU_SCREEN)
            {
                // The shop header is shown only on the main menu and closed on every other screen.
                ShopHeader.Show(transform);
            }
            else
            {
                ShopHeader.Close();
            }
        }
        public override void Remap()
        {
            base.Remap();

            //NICKNAME
            NickNameInput = TextInputs.Find(t => t.transform.name == "InpNickName");

            //LANGUAGES
            LangsDropDown = GetComponentsInChildren<Dropdown>(true).Where(e => e.transform.name == "CMBLangList").FirstOrDefault();
            if(LangsDropDown)
            {
                // Options keep the order of LanguageList, so a dropdown index is also an index
                // into that list.
                LangsDropDown.options = MasterDataManager.Instance.LanguageList.Select(language => new Dropdown.OptionData(language.Title)).ToList();
                LangsDropDown.value = MasterDataManager.Instance.LanguageList.FindIndex(
                    lang => lang.LanguageId == UserDataManager.Instance.UserStatus.LanguageId
                );
            }

            // 解像度
            ResolutionsDropDown = GetComponentsInChildren<Dropdown>(true).Where(e => e.transform.name == "CMBScreenResolutions").FirstOrDefault();
            if (ResolutionsDropDown)
            {
                ResolutionsDropDown.options = ScreenResolutions.Select(SR => new Dropdown.OptionData( SR.x + " x " + SR.y)).ToList();
                // Matches on width only, so at 1366x768 the dropdown selects index 3.
                ResolutionsDropDown.value = ScreenResolutions.FindIndex(SR => SR.x == Screen.width);
            }

            // 음악 설정
            Button BtnContinueGame = this.GetElement<Button>("BtnContinueGame");
            Toggle TglBgm = this.GetElement<Toggle>("TglBgm");
            if (TglBgm)
            {
                // The toggle's background shows while music is off and its checkmark while it is
                // on, so exactly one of the two is visible.
                TglBgm.onValueChanged.AddListener((bool a) =>
                {
                    ToggleBgm(TglBgm.isOn);
                    TglBgm.GetBackground().enabled = !TglBgm.isOn;
                    TglBgm.GetCheckMark().enabled = TglBgm.isOn;
                 });
            }

            // サイズ
            Text text = transform.Child<Text>("context");
            if (text)
            {
                // Applies the static font choice that TextBig and TextNormal store, so the example
                // text keeps its size when the menu is rebuilt.
                text.fontSize = GameTextUI.useBigFont == false ? GameTextUI.smallFontSize : GameTextUI.bigFontSize;
            }
        }
        public void OnOpenShop(ShopType type)
        {
            // The tab key is the lowercased enum name, "ruby" or "ticket".
            IDictionary<string, object> param = new Dictionary<string, object> { { "tab", type.ToString().ToLower() } };
            GlobalSceneManager.ShowShop(param);
        }

        private void AddRuby() { OnOpenShop(ShopType.Ruby); }
        private void AddTicket() { OnOpenShop(ShopType.Ticket); }

        private void SetPlayerName(string newName)
        {
            // An empty argument falls back to the nickname field's text; if both are empty, the
            // name is left unchanged.
            if (string.IsNullOrEmpty(newName) && NickNameInput)
            {
                UserDataManager.Instance.SetCharacterName(NickNameInput.text);
            }
            else if(!string.IsNullOrEmpty(newName))
            {
                UserDataManager.Instance.SetCharacterName(newName);
            }
        }

        private void Back()
        {
            // Returns only when the previous screen differs from the one now shown, so calling
            // Back twice does not bounce between two screens.
            if (LastScreen && LastScreen != ActualScreen)
            {
                ScreenChange(LastScreen.transform.name);
            }
        }

        private void PlayVideo(string videoPath, Action OnFinish = null)
        {
            // The player is attached to the UI camera, so its near-plane render covers what that
            // camera shows.
            videoPlayer = UICamera.gameObject.AddComponent<VideoPlayer>();
            videoPlayer.clip = (VideoClip)Resources.Load(videoPath, typeof(VideoClip));
            if (videoPlayer.clip == null)
            {
                OnFinish();
                return;
            }

            // set up display, open aspect
            videoPlayer.renderMode = VideoRenderMode.CameraNearPlane;
            videoPlayer.aspectRatio = VideoAspectRatio.FitVertically;
            videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            AudioManager.setVideoAudioSource(videoPlayer);
            // Play on awake means reactivating the camera object below starts playback without an
            // explicit Play call.
            videoPlayer.playOnAwake = true;

            if (OnFinish != null)
            {
                // Stored in a field so InputHandler can call the same end handler when the player
                // skips the movie.
                onIntroMovEnds = delegate (VideoPlayer p)
                {
                    Destroy(videoPlayer);
                    OnFinish();
                };
                videoPlayer.loopPointReached += onIntroMovEnds;
            }

            // The camera object, which also holds the video player, is disabled and then
            // re-enabled after the 1.0f delay, and that reactivation starts playback.
            UICamera.gameObject.SetActive(false);
            StartCoroutine(
                Delay(() => { videoPlayer.gameObject.SetActive(true); }, 1.0f)
            );
        }

        private void SetOrientation(bool isPortrait = true)
        {
            Debug.Log("SetOrientation:" + isPortrait);
            // Only the container for the configured orientation stays active; either container may
            // be absent.
            if (PortraitCont != null)
            {
                PortraitCont.gameObject.SetActive(isPortrait);
            }

            if (LandscapeCont != null)
            {
                LandscapeCont.gameObject.SetActive(!isPortrait);
            }        
        }

        void Play()
        {
            if (config != null)
            {
                System.Action NextScene = () => {
                    // The fade targets the main menu screen, and the game start request runs only
                    // in its completion callback.
                    ScreenFade(MAIN_MENU_SCREEN, false, () => 
                    {
                        var dramaMD = MasterDataManager.Instance.GetDramaMasterData(DeviceUtil.GetPakcageName());
                        GameManager.Instance.RequestGameStart(dramaMD.DramaId, dramaMD.EpisodeList.First().EpisodeId, 1);
                    });
                };
                NextScene();
            }
            else
            {
                throw new Exception("Config file not found");
            }
        }

        /// <summary>
        /// The server reset is requested only after the player confirms the modal, and only if a
        /// save exists for the episode. On success the loading view is hidden and Play starts the
        /// episode; without a readable save, Play starts it at once.
        /// </summary>
        void ResetEpisode(int episodeId)
        {
            var txt = MasterDataManager.Instance.I18N("EPISODE_DATA_RESET");

            // Runs only if the player confirms the modal; cancel does nothing.
            System.Action ok = () => {
                var dramaMD = MasterDataManager.Instance.GetDramaMasterData(DeviceUtil.GetPakcageName());
                var epMD = MasterDataManager.Instance.GetEpisodeMasterData(episodeId);
                Debug.LogFormat("emd.EpisodeId:{0}", epMD);
                if (GameManager.Instance.ExistsSaveData(dramaMD.DramaId, epMD.EpisodeId, 1)) {
                    var save = GameManager.Instance.LoadSaveData(dramaMD.DramaId, epMD.EpisodeId, 1);
                    if (save != null) {
                        var loading = GlobalSceneManager.ShowLoading();
                        ApiManager.Instance.RequestUserStoryReset(
                            save,
                            () => {
                                // The return below stops the shared Play call at the end of ok, so
                                // Play runs only from this success callback. On failure only the
                                // loading view is hidden and the episode does not start.
                                if (loading != null) { loading.Hide(); Play(); }
                            },
                            () =>
                            {
                                if (loading != null) { loading.Hide(); }
                            }
                        );
                        return;
                    }
                }
                Play();
            };
            System.Action cancel = () => { };
            UIManager.ShowMessageModal(txt, ok, cancel);
        }

        private void NewGame()
        {
            var dramaMD = MasterDataManager.Instance.GetDramaMasterData(DeviceUtil.GetPakcageName());
            // New Game goes through the reset confirmation for the first episode, while
            // ContinueGame starts that episode directly and keeps its save.
            ResetEpisode(dramaMD.EpisodeList.First().EpisodeId);
        }

        private void ContinueGame()
        {
            var dramaMD = MasterDataManager.Instance.GetDramaMasterData(DeviceUtil.GetPakcageName());
            GameManager.Instance.RequestGameStart(dramaMD.DramaId, dramaMD.EpisodeList.First().EpisodeId, 1);
        }

        private void SetResolution()
        {
            // The dropdown was filled from this same list in Remap, so its value indexes the
            // matching size; the window stays in windowed mode.
            Vector2 Res = ScreenResolutions[ResolutionsDropDown.value];
            Screen.SetResolution(Convert.ToInt32(Res.x), Convert.ToInt32(Res.y), false);
        }

        private void SaveSettings()
        {
            // SaveSettings applies the name first, then the resolution, and only then returns to
            // the previous screen.
            SetPlayerName(NickNameInput.text);
            SetResolution();
            Back();
        }

        private void SavePlayerName(){ SetPlayerName(NickNameInput.text); }

        private void TextBig()
        {
            // The flag is static, so Remap on later menu loads reapplies the big size.
            GameTextUI.useBigFont = true;
            transform.Child<Text>("context").fontSize = GameTextUI.bigFontSize;
        }
        private void TextNormal()
        {
            GameTextUI.useBigFont = false;
            transform.Child<Text>("context").fontSize = GameTextUI.smallFontSize;
        }

        public void OpenUrl(string url)
        {
            Application.OpenURL(url);
        }

        public void UserSettings()
        {
            StartCoroutine(UIManager.OpenInputNickName(true));
        }

        private void Exit()
        {
            // The current screen fades out first; it is deactivated and the app quits only when
            // the fade finishes.
            ScreenFade(ActualScreen.transform.name, false, () => {
                ActualScreen.gameObject.SetActive(false);
                Application.Quit();
            });
        }

        // Update is called once per frame
        void Update()
        {
            InputHandler();
        }
    }
}
