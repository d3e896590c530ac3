/*
 * Drives the game UI views directly by GameObject paths under GameUIManager/Root. The constructor
 * resets the engine, turns the debug build flag off and points resources at the source tree. Click
 * flips a Toggle or invokes a Button, then runs one frame so the effect shows. Shown relies on
 * GameObject.Find skipping inactive objects, so "not shown" means inactive or absent. Later tests
 * drive choices through a script, open and stack modals, and log the order in which a loaded
 * view's methods are called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuavoTo;
using QuavoToPlay;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuavoTo.Tests
{
	public class UiTests
	{
		public UiTests()
		{
			EngineHost.Reset();
			// With the flag off, the settings list has no debug rows; the settings test turns it
			// on and back off.
			EngineHost.DebugBuild = false;
			EngineHost.ResourceRoot = TestFiles.SourceResources();
		}

		const string Ui = "GameUIManager/Root/";

		static GameObject Find(string path) => GameObject.Find(path);
		static bool Shown(string path) => Find(path) != null;
		static string TextAt(string path) => Find(path).GetComponent<Text>().text;

		static void Click(string path)
		{
			var go = Find(path);
			Assert.NotNull(go);
			var toggle = go.GetComponent<Toggle>();
			// A Toggle is flipped through isOn, which fires its value-changed listeners, and a
			// Button is clicked through onClick.
			if (toggle != null) toggle.isOn = !toggle.isOn;
			else go.GetComponent<Button>().onClick.Invoke();
			EngineHost.RunFrame(1f / 60f);
		}

		[Fact]
		public void TextBoxShowsSpeakerAndTextAsTheUIModuleSetsThem()
		{
			var ui = GameUIManager.Instance;
			EngineHost.RunFrame(1f / 60f);
			// Before any text is set, neither the text box nor the game buttons are shown.
			Assert.False(Shown(Ui + "GameTextUI"));
			Assert.False(Shown(Ui + "GameUI"));

			ui.ChangeText("Good morning.", true);
			ui.ChangeSpeakerText("Alice");
			ui.TextBoxHidden = false;
			Assert.Equal("Good morning.", TextAt(Ui + "GameTextUI/textbg/Context"));
			// Short names are padded to 10 characters and the box follows the name's width.
			Assert.Equal("Alice     ", TextAt(Ui + "GameTextUI/SpeakerBox/SpeakerName"));
			var box = (RectTransform)Find(Ui + "GameTextUI/SpeakerBox").transform;
			// The box width follows the padded name's preferred width, while its height stays 60.
			Assert.Equal(Find(Ui + "GameTextUI/SpeakerBox/SpeakerName").GetComponent<Text>().preferredWidth, box.sizeDelta.x);
			Assert.Equal(60f, box.sizeDelta.y);
			Assert.True(Shown(Ui + "GameUI"));
			// The box alpha comes from the user's setting.
			Assert.Equal(UserDataManager.Instance.UserLocal.DialogBoxAlpha, Find(Ui + "GameTextUI/textbg").GetComponent<Image>().color.a);

			ui.ChangeSpeakerText("");
			// An empty speaker hides the whole speaker box, not just its text.
			Assert.False(Shown(Ui + "GameTextUI/SpeakerBox"));

			// Typed text keeps its tags: a tag inside another one is closed before it.
			var rich = new GameTextUI.RichParser("<color=red>ab<b>cd</b>ef</color> g");
			Assert.Equal("<color=red>ab<b>cd</b>ef</color> g", rich.GetText(rich.Length));
			// Typing three characters keeps a, b and c inside their tags, closing b before color.
			// The untyped "def" follows in a fully transparent color.
			Assert.Equal("<color=red>ab<b>c</b></color><color=#00000000>def</color>", rich.GetText(3));

			// Pausing (and the editor's hidden text box) shows the scene alone until resumed.
			ui.Paused = true;
			Assert.False(Shown(Ui + "GameTextUI"));
			Assert.False(Shown(Ui + "GameUI"));
			ui.Paused = false;
			Assert.True(Shown(Ui + "GameTextUI"));
			// UIHidden and TextBoxHidden each hide the text box on their own.
			ui.UIHidden = true;
			Assert.False(Shown(Ui + "GameTextUI"));
			ui.UIHidden = false;
			ui.TextBoxHidden = true;
			Assert.False(Shown(Ui + "GameTextUI"));
		}

		[Fact]
		public void ChoiceButtonsJumpTheThreadToTheChosenBranch()
		{
			var game = GameManager.Instance;
			game.PlayerName = "Bob";
			// The ids are 1 choice, 2 option Left, 3 its line, 4 option Right and 5 its line, so
			// picking Right moves the thread from 1 to 5. No canvas is given.
			game.StartWithScript("choice()\noption(Left)\n: You went left.\noption(Right)\n: You went right.\nendchoice()\n", null, 1, 1);
			EngineHost.RunFrames(5);

			Assert.Equal("Left", TextAt(Ui + "GameQuestionUI/Choices/Choice1/Label"));
			Assert.Equal("Right", TextAt(Ui + "GameQuestionUI/Choices/Choice2/Label"));
			Assert.Equal(1, game.Engine.Thread.CommandId);

			Click(Ui + "GameQuestionUI/Choices/Choice2");
			EngineHost.RunFrames(3);
			Assert.False(Shown(Ui + "GameQuestionUI"));
			Assert.Equal(5, game.Engine.Thread.CommandId);
			Assert.True(UserDataManager.Instance.UserLocal.IsChoiced);
		}

		[Fact]
		public void FadeAndFlashRunOnTheScreenImage()
		{
			var fade = GameUIManager.Instance.FadeScreen;
			EngineHost.RunFrame(1f / 60f);
			Assert.False(Shown(Ui + "FadeScreenUI/Image"));
			Color Color() => Find(Ui + "FadeScreenUI/Image").GetComponent<Image>().color;

			bool done = false;
			fade.Fade(FadeScreenUI.FADE_TYPE.OUT, 0.5f, () => done = true);
			// Ten frames of 0.1 s pass the 0.5 s fade: the callback has run, and the image is
			// opaque black.
			EngineHost.RunFrames(10, 0.1f);
			Assert.True(done);
			Assert.Equal(0f, Color().r);
			Assert.Equal(1f, Color().a);

			fade.Fade(FadeScreenUI.FADE_TYPE.IN, 0.5f);
			EngineHost.RunFrames(2, 0.1f);
			// After 0.2 s of a 0.5 s fade in, the alpha lies strictly between the ends.
			Assert.InRange(Color().a, 0.01f, 0.99f);
			EngineHost.RunFrames(10, 0.1f);
			Assert.False(Shown(Ui + "FadeScreenUI/Image"));

			// Flash: to white and back, then the image is out of the way.
			done = false;
			// Two frames in, the image is white; six more end the flash and hide the image.
			fade.Flash(() => done = true);
			EngineHost.RunFrames(2, 0.1f);
			Assert.Equal(1f, Color().r);
			EngineHost.RunFrames(6, 0.1f);
			Assert.True(done);
			Assert.False(Shown(Ui + "FadeScreenUI/Image"));
		}

		[Fact]
		public void GameUIButtonsReachTheGameAndTheModals()
		{
			var ui = GameUIManager.Instance;
			// The game buttons show only while the text box is not hidden.
			ui.TextBoxHidden = false;
			EngineHost.RunFrame(1f / 60f);

			Click(Ui + "GameUI/BtnMenu");
			Assert.True(Shown(Ui + "Modals/GameSettingUI"));
			Assert.True(Find(Ui + "GameUI").GetComponent<Animator>().GetBool("tap"));

			Click(Ui + "GameUI/BtnStory");
			Assert.True(Shown(Ui + "Modals/ModalGameStory"));
			// Opening the story modal alone closes the settings modal.
			Assert.False(Shown(Ui + "Modals/GameSettingUI"));
			Click(Ui + "Modals/ModalGameStory/BtnClose");
			Assert.False(Shown(Ui + "Modals/ModalGameStory"));
			Click(Ui + "GameUI/BtnInGameMenu");
			Assert.True(Shown(Ui + "Modals/GameSettingUI"));

			// Fast forward hides every other button until it stops.
			Click(Ui + "GameUI/TogOnAutoMode");
			Assert.False(Shown(Ui + "GameUI/BtnMenu"));
			Assert.True(Shown(Ui + "GameUI/TogOnAutoMode"));
			Click(Ui + "GameUI/TogOnAutoMode");
			Assert.True(Shown(Ui + "GameUI/BtnMenu"));
			// Opening the settings stops fast forward too, and clears the toggle.
			Click(Ui + "GameUI/TogOnAutoMode");
			// OnMenu stops fast forward and clears the toggle.
			ui.GetComponentInChildren<GameUI>().OnMenu();
			Assert.False(Find(Ui + "GameUI/TogOnAutoMode").GetComponent<Toggle>().isOn);
			Assert.True(Shown(Ui + "GameUI/BtnMenu"));

			GameManager.Instance.PlayerName = "Bob";
			GameManager.Instance.StartWithScript(": Hello.\n", null, 1, 1);
			Assert.True(GameManager.Instance.IsInGame);
			Click(Ui + "GameUI/BtnHome");
			Assert.False(GameManager.Instance.IsInGame);
		}

		[Fact]
		public void SettingRowsRenameThePlayerAndShowDebugRows()
		{
			GameManager.Instance.PlayerName = "Bob";
			// A non-debug build lists the rename row only.
			GameUIManager.ShowModal(ENGINE_V1_COMPONENT.GAME_SETTING_UI);
			EngineHost.RunFrames(2);
			const string Content = Ui + "Modals/GameSettingUI/Content/";
			Assert.Equal(MasterDataManager.Instance.I18N("SETTING_NAME"), TextAt(Content + "RenameItem/Title"));
			Assert.Equal(2, Find(Content.TrimEnd('/')).transform.childCount);

			Click(Content + "RenameItem");
			Assert.True(Shown(Ui + "Modals/ModalInput/BtnCancel"));
			// The surrounding spaces are trimmed from the name before it is kept.
			Find(Ui + "Modals/ModalInput/Input").GetComponent<InputField>().text = " Carol ";
			Click(Ui + "Modals/ModalInput/BtnOK");
			Assert.Equal("Carol", GameManager.Instance.PlayerName);
			Assert.False(Shown(Ui + "Modals/ModalInput"));
			// The settings list was built again on return (old rows go at the frame's end).
			EngineHost.RunFrame(1f / 60f);
			Assert.Equal(2, Find(Content.TrimEnd('/')).transform.childCount);

			// A debug build adds AUTO, CHAPTER CHANGE, JUMP TO and the debug info toggle.
			EngineHost.DebugBuild = true;
			GameUIManager.ShowModal(ENGINE_V1_COMPONENT.GAME_SETTING_UI);
			EngineHost.RunFrames(2);
			var rows = Find(Content.TrimEnd('/')).GetComponentsInChildren<SettingItem>().Select(r => r.GetComponentInChildren<Text>().text).ToList();
			Assert.Equal(new[] { MasterDataManager.Instance.I18N("SETTING_NAME"), "AUTO", "CHAPTER CHANGE", "JUMP TO", "SHOW DEBUG INFO" }, rows);
			var toggle = Find(Content.TrimEnd('/')).GetComponentInChildren<Toggle>();
			toggle.isOn = true;
			Assert.True(Shown(Ui + "InGameDebugUI"));
			toggle.isOn = false;
			Assert.False(Shown(Ui + "InGameDebugUI"));
			EngineHost.DebugBuild = false;
		}

		[Fact]
		public void NicknamePromptWaitsForAValidName()
		{
			bool ended = false;
			// Passing false gives a prompt without a cancel button. The coroutine ends only after
			// a valid name is accepted and a frame has run.
			IEnumerator Prompt() { yield return GameUIManager.OpenInputNickName(false); ended = true; }
			GameUIManager.Instance.StartCoroutine(Prompt());
			EngineHost.RunFrame(1f / 60f);
			Assert.False(Shown(Ui + "Modals/ModalInput/BtnCancel"));

			var input = Find(Ui + "Modals/ModalInput/Input").GetComponent<InputField>();
			input.text = "  ";
			// A name of blanks is refused, and the modal stays open.
			Click(Ui + "Modals/ModalInput/BtnOK");
			Assert.True(Shown(Ui + "Modals/ModalInput"));
			Assert.False(ended);

			input.text = "Alice";
			Click(Ui + "Modals/ModalInput/BtnOK");
			EngineHost.RunFrame(1f / 60f);
			Assert.True(ended);
			Assert.Equal("Alice", GameManager.Instance.PlayerName);
		}

		[Fact]
		public void PopupConfirmShowsItsTextAndReportsItsClose()
		{
			bool closed = false;
			GameUIManager.Instance.OpenPopupConfirm("Notice", "The door is locked.", () => closed = true);
			Assert.Equal("Notice", TextAt(Ui + "Modals/ModalConfirm/Title"));
			Assert.Equal("The door is locked.", TextAt(Ui + "Modals/ModalConfirm/Message"));
			Click(Ui + "Modals/ModalConfirm/BtnOK");
			Assert.True(closed);
			Assert.False(Shown(Ui + "Modals/ModalConfirm"));
		}

		class Menu : DynamicUIBase
		{
			public int rubies;
			/// <summary>
			/// AddRuby is private and not called in this file; the BtnAddRuby button is expected to
			/// reach it.
			/// </summary>
			void AddRuby() { rubies++; }
		}

		[Fact]
		public void MenuButtonsAnswerOnceAfterTheirViewIsRemappedAgain()
		{
			var menu = new GameObject("Menu").AddComponent<Menu>();
			menu.Prefab = PrefabManager.LoadPrefab("Prefabs/IndividualMainMenu", menu.transform).transform;
			// Remapping twice must not double the handler: one click adds exactly one ruby.
			menu.Remap();
			menu.Remap();
			menu.ScreenChange("MainMenu");
			EngineHost.RunFrames(30);
			Click("Menu/IndividualMainMenu/Landscape/MainMenu/BtnAddRuby");
			Assert.Equal(1, menu.rubies);
		}

		class Row : GNUIComponent
		{
			public List<string> log = new List<string>();
			/// <summary>
			/// Each call is logged with the data count, so the log shows both the call order and
			/// what data the view sees.
			/// </summary>
			public override void Init() { log.Add("Init " + Data.Count); }
			public override void ExecuteAfterOneFrame() { log.Add("After " + Data.Count); }
			public override void Remap() { log.Add("Remap"); }
		}

		[Fact]
		public void ViewsLoadWithTheirDataAndModalsStack()
		{
			var parent = new GameObject("parent").transform;
			var prefab = new GameObject("row");
			prefab.AddComponent<Row>();
			var data = new Dictionary<string, object> { { "a", 1 } };
			// LoadUIBase calls Remap and then Init at once with one entry. ExecuteAfterOneFrame
			// runs on the next frame and sees the entry added after loading, a count of two.
			var row = (Row)GNUIManager.LoadUIBase(prefab, parent, data, true);
			data["b"] = 2;
			Assert.Same(parent, row.transform.parent);
			Assert.Equal(new[] { "Remap", "Init 1" }, row.log);
			EngineHost.RunFrame(1f / 60f);
			Assert.Equal(new[] { "Remap", "Init 1", "After 2" }, row.log);
			Assert.NotNull(PrefabManager.LoadPrefab("Items/LineItem", parent));

			// Quiet keeps the expected errors for the missing prefab paths out of the log; both
			// loads return null.
			Debug.Quiet = true;
			Assert.Null(GNUIManager.LoadUIBase("Prefabs/NoSuchView", parent));
			Assert.Null(GameUIManager.ShowModal("Prefabs/Modals/NoSuchModal"));
			Debug.Quiet = false;

			// A modal opened over another keeps it; closing the top one resumes the one below.
			var settings = GameUIManager.ShowModal(ENGINE_V1_COMPONENT.GAME_SETTING_UI);
			bool hidden = false;
			var loading = GlobalSceneManager.ShowLoading(false);
			// The last argument opens the confirm over the others. Settings and loading stay
			// active, and hiding the confirm runs its hide callback.
			var confirm = GameUIManager.ShowModal<ModalConfirm>(ModalName.MODAL_CONFIRM, null, () => hidden = true, true);
			Assert.True(settings.gameObject.activeSelf && loading.gameObject.activeSelf);
			confirm.Hide();
			Assert.True(hidden);
			loading.Hide();
			// Opened alone, a modal closes the others; a closed view goes, and opens afresh.
			var again = GameUIManager.ShowModal(ENGINE_V1_COMPONENT.GAME_SETTING_UI);
			Assert.NotSame(settings, again);
			GameUIManager.ShowModal(ModalName.MODAL_GAME_STORY);
			EngineHost.RunFrame(1f / 60f);
			// Unity compares destroyed objects as false, so after the frame neither settings
			// instance is left once the story modal opens alone.
			Assert.False(settings || again);
			GameUIManager.CloseAllModals();
			Assert.Empty(GameObject.Find("GameUIManager/Root/Modals").GetComponentsInChildren<GNUIModal>());
		}
	}
}
