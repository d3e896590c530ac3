/*
 * Runs the story engine end to end. The constructor resets the static engine and scene state and
 * serves a canvas description, a PNG and two empty audio files from memory. It then builds the
 * game scene and runs one frame. Each test starts a script through Play and moves it on with
 * simulated Return presses, mouse clicks and frames. It reads the outcome back from UI Text
 * components, object transforms under a "camera" parent, playing audio sources and the applied
 * scene state. The first tests call the parser alone, and the last ones call argument naming,
 * state JSON and expressions directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using QuavoTo;
using QuavoTo.V1;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace QuavoTo.Tests
{
	public class StoryTests
	{
		/// <summary>
		/// Holds every resource a test loads; the constructor makes it the global
		/// ResourcesProvider, so loads by name are answered from its map.
		/// </summary>
		readonly TestFiles.MemoryProvider m_files = new TestFiles.MemoryProvider();

		/// <summary>
		/// Two layers with their cameras, two image objects and a character whose expression part
		/// starts as smile. Every image path names the same 4x4 PNG, so only the declared sizes
		/// tell them apart.
		/// </summary>
		const string Canvas = @"<canvas w='1920' h='1080'>
  <layer name='bg' camera='background'/>
  <layer name='chara' camera='character'/>
  <room name='room' as='image' layer='bg' path='img/full.png' w='1920' h='1080'/>
  <door name='door' as='image' layer='chara' path='img/full.png' w='400' h='400'/>
  <Alice name='Alice' layer='chara'>
    <parts name='expression' default='smile'>
      <image name='smile' path='img/full.png' w='400' h='800'/>
      <image name='angry' path='img/full.png' w='400' h='800'/>
    </parts>
  </Alice>
</canvas>";

		public StoryTests()
		{
			// The engine and scene state are static, so they are reset before each test; otherwise
			// scene objects, variables and pushed analytics would carry over from the previous
			// test.
			EngineHost.Reset();
			EngineHost.ResourceRoot = TestFiles.SourceResources();
			SceneStateManager.ResetState();
			SceneStateManager.Init();
			AnalyticsHelper.Pushed.Clear();
			ResourcesProvider.provider = m_files;
			m_files.map["canvas.xml"] = Encoding.UTF8.GetBytes(Canvas);
			m_files.map["img/full.png"] = TestFiles.Png(4, 4);
			// The audio entries are 32000 zero bytes; the sound test checks only which sources
			// play, never what they sound like.
			m_files.map["music.mp3"] = new byte[32000];
			m_files.map["hello.mp3"] = new byte[32000];
			// The scene is built only after every memory file is in place, and one frame then runs
			// before any test starts.
			QuavoTo.Player.GameScene.Build();
			EngineHost.RunFrame(1f / 60f);
		}


		/// <summary>
		/// Read again on every use rather than kept, because each test's engine comes from its own
		/// StartWithScript call.
		/// </summary>
		static CommandThread Thread => GameManager.Instance.Engine.Thread;

		/// <summary>
		/// Sets the player name that {PlayerName} expands to, starts the script against canvas.xml
		/// at command id from, and runs 60 frames so the first stop (a line, a choice or a wait) is
		/// reached.
		/// </summary>
		static void Play(string script, int from = 1)
		{
			GameManager.Instance.PlayerName = "Mia";
			GameManager.Instance.StartWithScript(script, "canvas.xml", from, 1);
			EngineHost.RunFrames(60);
		}

		/// <summary>
		/// Presses and releases Return before any frame runs, then runs frames; callers pass fewer
		/// frames (30, 10) to look at a wait or a move before it ends.
		/// </summary>
		static void Enter(int frames = 60)
		{
			EngineHost.SetKey(KeyCode.Return, true);
			EngineHost.SetKey(KeyCode.Return, false);
			EngineHost.RunFrames(frames);
		}

		/// <summary>
		/// Returns null when no Text of that name is found under the UI manager; Speaker trims
		/// because short speaker names are padded with spaces.
		/// </summary>
		static string UIText(string name) => GameUIManager.Instance.GetComponentsInChildren<Text>().FirstOrDefault(t => t.name == name)?.text;
		static string Line => UIText("Context");
		static string Speaker => UIText("SpeakerName")?.Trim();

		/// <summary>
		/// A canvas object is a transform named after its slot or object whose parent is named
		/// "camera". Every scene root is searched, so objects in any loaded scene count.
		/// </summary>
		static IEnumerable<Transform> ObjectRoots(string name) =>
			EngineHost.SceneRoots().SelectMany(r => r.GetComponentsInChildren<Transform>()).Where(t => t.name == name && t.parent != null && t.parent.name == "camera");

		/// <summary>Names of the shown sprites of a canvas object (empty when it is not on the canvas).</summary>
		static string[] Shown(string name) => ObjectRoots(name).SelectMany(t => t.GetComponentsInChildren<Renderer>()).Select(r => r.name).OrderBy(n => n).ToArray();

		/// <summary>
		/// Picks the first button whose child Text equals the choice; First throws when no such
		/// button exists, which fails the test.
		/// </summary>
		static void Click(string choiceText) =>
			GameUIManager.Instance.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<Text>().text == choiceText).onClick.Invoke();

		/// <summary>
		/// GameObject.Find returns only active objects, so this is empty whenever the question UI
		/// is hidden.
		/// </summary>
		static string[] ChoiceButtons => GameObject.Find("GameUIManager/Root/GameQuestionUI/Choices")?.GetComponentsInChildren<Text>().Select(t => t.text).ToArray() ?? new string[0];

		/// <summary>
		/// Only sources that are playing count, so a stopped or faded-out channel gives an empty
		/// array.
		/// </summary>
		static AudioSource[] Sounds(string channel) => EngineHost.SceneRoots().SelectMany(r => r.GetComponentsInChildren<AudioSource>()).Where(s => s.name == channel && s.isPlaying).ToArray();

		// ---- the parser

		[Fact]
		public void ParserReadsEveryLineKindIntoCommandsWithIds()
		{
			// Ten source lines give nine commands: the comment line and the trailing empty line
			// make none, and ids count commands from 1. A content line splits at its first colon
			// only, so "Bob: hi." stays in the text. Function args split at commas outside quotes
			// and lose the quotes; "x:100" stays one raw arg. Character args are trimmed.
			var cmds = CommandParser.Parse(string.Join("\n",
				"// a comment", "Alice: Good morning, Bob: hi.", ": The door creaks.", "canvas_add(door, \"a, b\", x:100)",
				"Alice.enter(casual, smile)", "wait(1.5)", "wait(0, input)", "clear()", "purchase(key)", "set(love += 1)", ""));
			Assert.Equal(Enumerable.Range(1, 9), cmds.Select(c => c.Id));
			var content = (ContentCommand)cmds[0];
			Assert.Equal(("Alice", "Good morning, Bob: hi."), (content.NickName, content.Text));
			Assert.Equal("", ((ContentCommand)cmds[1]).NickName);
			var func = (FuncCommand)cmds[2];
			Assert.Equal("canvas_add", func.Name);
			Assert.Equal(new[] { "door", "a, b", "x:100" }, func.Args);
			var chr = (CharacterCommand)cmds[3];
			Assert.Equal(("Alice", "enter", "casual,smile"), (chr.Name, chr.FuncName, string.Join(",", chr.Args)));
			Assert.Equal((1.5f, false), (((WaitCommand)cmds[4]).Time, ((WaitCommand)cmds[4]).WaitForInput));
			Assert.True(((WaitCommand)cmds[5]).WaitForInput);
			Assert.IsType<ClearCommand>(cmds[6]);
			Assert.Equal("key", ((PurchaseCommand)cmds[7]).key);
			Assert.Equal("love += 1", ((SetExpressionCommand)cmds[8]).Expression);
		}

		[Fact]
		public void ParserLinksNestedBlocksAndRefusesUnbalancedOnes()
		{
			// Thirteen lines give fourteen commands because if() adds a condition command after
			// its start. The if is id 3, its condition 4, ": one" 5, elif 6, restart 7, else 8 and
			// endif 9. Then come option(B) 10, the inner choice 11, option(door) 12 and the inner
			// endchoice 13, with the outer endchoice at 14.
			var cmds = CommandParser.Parse(string.Join("\n",
				"choice()", "option(A)", "if(x == 1)", ": one", "elif(x == 2)", "restart()", "else()", "endif(clear)",
				"option(B)", "choice(objects)", "option(door)", "endchoice()", "endchoice(clear)"));
			var start = (ChoiceStartCommand)cmds[0];
			Assert.Equal(new[] { "A", "B" }, start.choices.Select(c => c.Text));
			Assert.Same(cmds[13], start.choiceEnd);
			Assert.True(start.choices.All(c => c.choiceEnd == start.choiceEnd) && start.choiceEnd.Clear);
			var cond = (ConditionStartCommand)cmds[2];
			Assert.Equal(new[] { "x == 1", "x == 2", "" }, cond.conditions.Select(c => c.Expression));
			Assert.Equal(new[] { 4, 6, 8 }, cond.conditions.Select(c => c.Id));
			Assert.True(cond.conditions.All(c => c.conditionEnd == cond.conditionEnd) && cond.conditionEnd.Clear && cond.conditionEnd.Id == 9);
			Assert.Same(start, ((ChoiceRestartCommand)cmds[6]).choiceStart);
			var inner = (ChoiceStartCommand)cmds[10];
			Assert.True(inner.useObjects);
			Assert.Equal(13, inner.choiceEnd.Id);
			Assert.Equal(14, cmds.Count);

			// An unclosed or unopened block, option, restart or else outside its block, crossing
			// blocks and a line with no colon or call each make Parse return null instead of a
			// partial list.
			foreach (var bad in new[] { "if(a)", "endif()", "choice()\noption(a)", "choice()\nif(a)\nendchoice()\nendif()", "option(a)", "restart()", "else()", "just words" })
				Assert.Null(CommandParser.Parse(bad));
		}

		// ---- the thread through the engine

		[Fact]
		public void ContentLinesShowTheirSpeakerAndWaitForInputToTheChaptersEnd()
		{
			// Background is command 1, so the two content lines are 2 and 3. These are the ids
			// kept in the history once the chapter has ended.
			Play("background(room)\nAlice: Hello, {PlayerName}.\n: The door creaks.");
			Assert.Equal(CommandThread.COMMAND_STATUS.WAITING, Thread.STATUS);
			Assert.Equal(("Hello, Mia.", "Alice"), (Line, Speaker));
			Assert.Equal(new[] { "room" }, Shown("background"));
			// Thirty more frames leave the line in place: a content line moves on only on input.
			EngineHost.RunFrames(30);
			Assert.Equal("Hello, Mia.", Line);
			Enter();
			// The empty speaker hides the speaker box, so Speaker can be null here.
			Assert.Equal(("The door creaks.", ""), (Line, Speaker ?? ""));
			Assert.True(GameManager.Instance.IsInGame);
			Enter();
			Assert.Equal(CommandThread.COMMAND_STATUS.END, Thread.STATUS);
			Assert.False(GameManager.Instance.IsInGame);
			Assert.Equal(new List<int> { 2, 3 }, GameManager.Instance.LoadedSaveData.HistoryTextIDs);
		}

		[Fact]
		public void WaitWaitsItsTimeThenForInput()
		{
			// The ids are 1 ": a", 2 wait(1), 3 ": b", 4 wait(0, input) and 5 ": c". Thirty frames
			// after the Enter, the thread is still inside the one-second wait, and forty more let
			// it end.
			Play(": a\nwait(1)\n: b\nwait(0, input)\n: c");
			Enter(30);
			Assert.Equal(2, Thread.CommandId);
			EngineHost.RunFrames(40);
			Assert.Equal("b", Line);
			Enter();
			Assert.Equal((4, CommandThread.COMMAND_STATUS.WAITING), (Thread.CommandId, Thread.STATUS));
			Enter();
			Assert.Equal("c", Line);
		}

		/// <summary>
		/// The ids are 1 enter, 2 choice, 3 option, 4 set, 5 ": hello", 6 option, 7 ": silence", 8
		/// restart and 9 endchoice(clear). Then come 10 if, 11 its condition, 12 ": liked", 13
		/// else, 14 ": not liked" and 15 endif. With a line put in front, ": hello" becomes id 6.
		/// </summary>
		const string Choices = "Alice.enter(casual)\nchoice()\noption(Say hello)\nset(love += 2)\n: hello\noption(Stay silent)\n: silence\nrestart()\nendchoice(clear)\n"
			+ "if(love >= 2)\n: liked\nelse()\n: not liked\nendif()";

		[Fact]
		public void ChoicesShowInTheQuestionUIAndRunTheChosenBranchAndConditionsReadTheSetVariable()
		{
			Play(Choices);
			Assert.Equal(new[] { "Say hello", "Stay silent" }, ChoiceButtons);
			// Alice shows her canvas default part, smile, because enter named no expression.
			Assert.Equal(new[] { "smile" }, Shown("Alice"));
			Click("Say hello");
			EngineHost.RunFrames(3);
			Assert.Equal("hello", Line);
			Assert.Equal(2, GameManager.Instance.LoadedSaveData.Data.IntVariables["love"]);
			Enter();
			Assert.Empty(Shown("Alice"));	// endchoice(clear)
			Assert.Equal("liked", Line);
		}

		[Fact]
		public void RestartAsksTheChoiceAgain()
		{
			// The silent branch sets nothing, so love is still unset when hello is chosen on the
			// second asking and adds 2.
			Play(Choices);
			Click("Stay silent");
			EngineHost.RunFrames(3);
			Assert.Equal("silence", Line);
			Enter();
			Assert.Equal(new[] { "Say hello", "Stay silent" }, ChoiceButtons);
			Click("Say hello");
			EngineHost.RunFrames(3);
			Enter();
			Assert.Equal("liked", Line);
		}

		[Fact]
		public void ObjectChoicesArePickedByClickingTheCanvasObject()
		{
			// Command 1 places the door and command 2 waits for a click on a canvas object. A
			// click at (100, 100) leaves the thread on 2, and a click at (960, 540), where the
			// door was placed, picks the door option.
			Play("canvas_add(door, door, 960, 540)\nchoice(objects)\noption(door)\n: opened\noption(room)\n: room\nendchoice()");
			Assert.Equal(1 + 1, Thread.CommandId);
			EngineHost.SetMousePosition(100, 100);
			EngineHost.SetMouseButton(0, true);
			EngineHost.SetMouseButton(0, false);
			EngineHost.RunFrames(3);
			Assert.Equal(2, Thread.CommandId);
			EngineHost.SetMousePosition(960, 540);
			EngineHost.SetMouseButton(0, true);
			EngineHost.SetMouseButton(0, false);
			EngineHost.RunFrames(3);
			Assert.Equal("opened", Line);
		}

		[Fact]
		public void ClearResetsTheScene()
		{
			// The Enter leaves ": a" and runs clear(), which removes both the background and the
			// character before ": b".
			Play("background(room)\nAlice.enter(casual)\n: a\nclear()\n: b");
			Assert.Equal(new[] { "smile" }, Shown("Alice"));
			Enter();
			Assert.Equal("b", Line);
			Assert.Empty(Shown("Alice"));
			Assert.Empty(Shown("background"));
		}

		[Fact]
		public void LoadFastForwardsIntoABranchRebuildingTheState()
		{
			// Line 6 ": hello" sits in the first branch: the scene before it is rebuilt, no question is asked.
			Play("background(room)\n" + Choices, 6);
			// History holds only id 6 afterwards: lines skipped while fast-forwarding are not
			// recorded.
			Assert.Equal(("hello", CommandThread.COMMAND_STATUS.WAITING), (Line, Thread.STATUS));
			Assert.Equal(new[] { "smile" }, Shown("Alice"));
			Assert.Equal(new[] { "room" }, Shown("background"));
			Assert.Empty(ChoiceButtons);
			Enter();
			Assert.Equal(new List<int> { 6 }, GameManager.Instance.LoadedSaveData.HistoryTextIDs);
			Assert.Equal("not liked", Line);	// the skipped set() changed no variable
		}

		[Fact]
		public void FastForwardRunsLinesUntilAChoiceStopsIt()
		{
			// Auto runs ": a" and ": b" without input and stops at the choice. After the click,
			// the chosen line is still shown ten frames later.
			Play(": a\n: b\n" + Choices);
			GameManager.Instance.Auto();
			EngineHost.RunFrames(10);
			Assert.Equal(new[] { "Say hello", "Stay silent" }, ChoiceButtons);
			Click("Stay silent");
			EngineHost.RunFrames(10);
			Assert.Equal("silence", Line);
		}

		// ---- the modules' commands

		[Fact]
		public void CharacterCommandsEnterChangeMoveAndExit()
		{
			// The first four enter args are positional and anim and flip are named. Only style and
			// expression become parts, and the location is (100, 50). permanent_var pins
			// expression to angry, so the later enter with smile still shows angry.
			// exit_characters removes her.
			Play("Alice.enter(casual, smile, 100, 50, anim:idle, flip:true)\n: a\nAlice.change_expression(angry)\nAlice.permanent_var(expression, angry)\n: b\n"
				+ "Alice.exit()\nAlice.enter(casual, smile)\n: c\nexit_characters()\n: d");
			var state = SceneStateManager.GetAppliedState().Permanent<CharacterModule.PermanentState>().characters.Get("Alice");
			Assert.Equal(new[] { "expression", "style" }, state.parts.Keys.OrderBy(k => k));	// anim and flip are no parts
			Assert.Equal(("idle", true, 100f, 50f), (state.animation, state.flip, state.location.x, state.location.y));
			Assert.Equal(new[] { "smile" }, Shown("Alice"));
			Enter();
			Assert.Equal(new[] { "angry" }, Shown("Alice"));
			Enter();
			Assert.Equal(new[] { "angry" }, Shown("Alice"));	// the saved part wins over the script's
			Enter();
			Assert.Empty(Shown("Alice"));
		}

		[Fact]
		public void CharacterMovesHoldTheScriptUntilTheyEnd()
		{
			// The move lasts one second. Thirty frames after the Enter the scene is busy and ": b"
			// is not reached, and after sixty more the move is over at x 300.
			Play("Alice.enter(casual)\n: a\nAlice.change_position(300, 0, time:1)\nAlice.to_front()\nwait(0)\n: b");
			Enter(30);
			Assert.True(SceneStateManager.Busy());
			Assert.Equal("a", Line);
			EngineHost.RunFrames(60);
			Assert.Equal("b", Line);
			Assert.Equal(300f, SceneStateManager.GetAppliedState().Permanent<CharacterModule.PermanentState>().characters.Get("Alice").location.x);
		}

		[Fact]
		public void SoundCommandsPlayMusicVoicesAndEffects()
		{
			// bgm loops, voice_stop and se_stop silence only their channels, and bgm("") fades the
			// music out over the extra frames.
			Play("bgm(music.mp3)\nvoice(hello.mp3)\nse(hello.mp3)\n: a\nvoice_stop()\nse_stop()\n: b\nbgm(\"\")\n: c");
			Assert.Single(Sounds("music"));
			Assert.True(Sounds("music")[0].loop);
			Assert.Single(Sounds("voice"));
			Assert.Single(Sounds("sfx"));
			Enter();
			Assert.Empty(Sounds("voice"));
			Assert.Empty(Sounds("sfx"));
			Assert.Single(Sounds("music"));		// voice_stop leaves the music
			Enter();
			EngineHost.RunFrames(40);			// faded out
			Assert.Empty(Sounds("music"));
		}

		[Fact]
		public void UICommandsHideTextShowPopupsAndShake()
		{
			// The ids are 1 ": a", 2 hide_text, 3 quake, 4 wait for input, 5 popup and 6 ": b". A
			// vertical quake moves only the background camera's y.
			Play(": a\nhide_text()\nquake(0.5, vertical, 1)\nwait(0, input)\npopup(Title, Body)\n: b");
			Assert.True(GameUIManager.Instance.GameText.gameObject.activeSelf);
			Enter(10);
			Assert.False(GameUIManager.Instance.GameText.gameObject.activeSelf);
			var shaken = GameObject.Find("CameraManager/BackgroundCamera").transform.localPosition;	// a vertical quake
			Assert.True(shaken.x == 0f && shaken.y != 0f);
			EngineHost.RunFrames(60);
			Enter();
			var ok = GameUIManager.Instance.GetComponentsInChildren<Button>().Where(b => b.GetComponentInParent<ModalConfirm>() != null).ToArray();
			Assert.NotEmpty(ok);
			Assert.Equal(6, Thread.CommandId);		// held while the popup is open
			ok[0].onClick.Invoke();
			EngineHost.RunFrames(3);
			Assert.Equal("b", Line);
		}

		[Fact]
		public void FractionsReadAlikeOnACommaDecimalDevice()
		{
			var culture = CultureInfo.CurrentCulture;
			// Under de-DE the decimal separator is a comma; fractional args must still read with a
			// dot. The finally restores the culture so other tests are unaffected.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Play("Alice.enter(casual, smile, x:100.5)\nbackground_fade_time(0.5)\ncamera_move(x:1.5, time:0.25)\nquake(0.5, vertical, 1)\n: a");
				var state = SceneStateManager.GetAppliedState();
				Assert.Equal(100.5f, state.Permanent<CharacterModule.PermanentState>().characters.Get("Alice").location.x);
				Assert.Equal(1.5f, CanvasManager.CameraPos.x);	// moved in 0.25 s
				Assert.Contains("\"fadeTime\":0.5,", SceneStateManager.GetState().ToJson());
				Assert.Equal(0f, GameObject.Find("CameraManager/BackgroundCamera").transform.localPosition.y);	// the 0.5 s quake is over
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void CommonCommandsSendMetricsAndOpenTheSurveyAndSteamIsAccepted()
		{
			// metrics pushes exactly one data entry with its key and value as strings.
			// unlock_achievement stops nothing, and a confirm modal is open afterwards.
			Play("metrics(read, 3)\nunlock_achievement(a1)\nsurvey(title:Tell us, description:Please)\n: a");
			var data = (MetricsAnalyticsData)Assert.Single(AnalyticsHelper.Pushed);
			Assert.Equal(("read", "3"), (data.key, data.value));
			Assert.NotNull(GameUIManager.Instance.GetComponentInChildren<ModalConfirm>());
		}

		// ---- the rules the jobs rest on

		class Probe : ModuleBase<Probe>
		{
			/// <summary>
			/// Handles no command itself. Named exposes NamedArgs with positional names from index
			/// 1, a then b.
			/// </summary>
			public override bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state, CommandEngine engine) => false;
			public Dictionary<string, string> Named(params string[] args) => NamedArgs(args.ToList(), 1, "a", "b");
		}

		[Fact]
		public void NamedArgsTakeKeysAndFillDefaultNamesInOrder()
		{
			var probe = new GameObject("p").AddComponent<Probe>();
			// "skip" at index 0 is ignored and "one" fills a. "key\" : \"v:w" splits at its first
			// colon, with quotes and spaces dropped, into key v:w. "two" fills b, while "three"
			// finds no free name and ":x" has an empty key, so neither is kept: three entries.
			var named = probe.Named("skip", "one", "key\" : \"v:w", "two", "three", ":x");
			Assert.Equal("one", named["a"]);
			Assert.Equal("two", named["b"]);
			Assert.Equal("v:w", named["key"]);
			Assert.Equal(3, named.Count);
		}

		[Fact]
		public void StateJsonRoundTripsEveryModulesParts()
		{
			// Character, sound and UI modules each add permanent or immediate parts. The JSON of a
			// copy read from the first JSON must match it exactly, and the immediate events must
			// survive as their own types. Malformed JSON gives null.
			Play("bgm(music.mp3)\nAlice.enter(casual, smile, x:10)\nAlice.animation(wave, count:1, after:idle)\nfadein()\nse(hello.mp3)");
			var state = SceneStateManager.GetState();
			string json = state.ToJson();
			var copy = new SceneStateManager.State();
			copy.FromJson(json);
			Assert.Equal(json, copy.ToJson());
			var events = copy.Immediate<CharacterModule.ImmediateState>().events;
			Assert.Contains(events, e => e is CharacterModule.ImmediateState.AnimationEvent a && a.animation == "wave" && a.count == 1);
			Assert.Contains(events, e => e is CharacterModule.ImmediateState.PositionEvent p && p.location.x == 10f);
			Assert.Equal(FadeScreenUI.FADE_TYPE.IN, copy.Immediate<UIModule.ImmediateState>().fade);
			Assert.Equal("music.mp3", copy.Permanent<SoundModule.PermanentState>().bgm);
			Assert.Null(JsonHelper.FromJson("{ not json"));
		}

		[Fact]
		public void ExpressionsAssignAndCompareIntegersAndStrings()
		{
			// love goes from 2 to -3 and copy takes -3. "route += _end" appends unquoted text,
			// giving alice_end. An unset name equals both 0 and "", an empty expression holds and
			// a bare name does not. Assigning text to love moves it from the integer to the string
			// variables.
			var e = new Expressions();
			e.Assign("love += 2");
			e.Assign("love -= 5");
			e.Assign("route = \"alice\"");
			e.Assign("route += _end");
			e.Assign("copy = love");
			Assert.Equal(-3, e.IntVariables["copy"]);
			Assert.Equal("alice_end", e.StringVariables["route"]);
			Assert.True(e.Compare("love == -3") && e.Compare("love < 0") && e.Compare("love <= -3") && e.Compare("love != 1"));
			Assert.False(e.Compare("love > -3") || e.Compare("love >= 0"));
			Assert.True(e.Compare("route == alice_end") && e.Compare("route != \"bob\""));
			Assert.True(e.Compare("unset == 0") && e.Compare("unset == \"\"") && e.Compare(""));
			Assert.False(e.Compare("unset"));
			e.Assign("love = text");
			Assert.False(e.IntVariables.ContainsKey("love"));
			Assert.Equal("text", e.StringVariables["love"]);
		}
	}
}
