/*
 * Shows the background image on the canvas from script commands in two phases. ApplyCommandToState
 * records commands into a persistent state (image type, per-image variables, camera effect, fade
 * time). When a type change should fade, it also records a one-shot immediate state. ApplyState
 * compares the persistent state with the last applied copy, pushes only the differences to canvas
 * and camera, and starts any queued fade. OnUpdate runs the fade frame by frame and swaps the
 * image at its midpoint; IsReady stays false until the fade ends, and Force cuts it short.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
	public class BackgroundModule : ModuleBase<BackgroundModule>
	{
		private enum FadeState
		{
			FADE_NONE = 0,
			FADE_OUT,
			FADE_IN
		}
		
		class BackgroundState
		{
			public string						type;
			public Dictionary<string, string>	variants = new Dictionary<string, string>();
		}
		class PermanentState : SceneStateManager.StatePrototype
		{
			public string						effect;
			public float						fadeTime;
			public BackgroundState				value = new BackgroundState();

			public string	GetName()
			{
				return "background";
			}
		}
		class ImmediateState : SceneStateManager.StatePrototype
		{
			public class FadeEvent
			{
				public BackgroundState			from;
				public BackgroundState			to;
				public float					time;
			}
			
			public FadeEvent				fade;
			public string	GetName()
			{
				return "background";
			}
		}
		/// <summary>
		/// A fade runs FADE_OUT on the old image with m_fadeTime falling from 1 to 0, then swaps to
		/// m_fadeToBackground and runs FADE_IN from 1 to 0 again; m_fadeTime is the remaining
		/// fraction of the current half.
		/// </summary>
		private FadeState			m_fadeState;
		private float				m_fadeTime;
		private float				m_fadeSpeed;
		private BackgroundState		m_fadeToBackground;
		
		/// <summary>
		/// The name is upper-cased so script text matches the enum's upper-case members; an
		/// unparsable name lands in the empty catch and leaves the current camera effect untouched.
		/// </summary>
		private void ChangeEffect(string name = "normal") {
			CameraManager.EFFECT_TYPE effectType = CameraManager.EFFECT_TYPE.NORMAL;
			try {
				effectType = (CameraManager.EFFECT_TYPE)System.Enum.Parse(typeof(CameraManager.EFFECT_TYPE), name.ToUpper());
				CameraManager.Instance.EffectOn(CameraManager.CAMERA_TYPE.BACKGROUND, effectType);
			}catch(System.Exception) {
			}
		}
		public override bool ApplyCommandToState(string name, List<string> args, SceneStateManager.State state, CommandEngine engine) {
			switch(name) {
			case "background":
				{
					PermanentState permanent = state.Permanent<PermanentState>();
					BackgroundState value = new BackgroundState();
					value.type = (args.Count > 0) ? args[0] : null;
					// A fade is queued only when a fade time is set and the type really changes;
					// with fade time 0, or the same image again, ApplyState switches at once.
					if (permanent.fadeTime > 0 && value.type != permanent.value.type) {
						ImmediateState immediate = state.Immediate<ImmediateState>();
						immediate.fade = new ImmediateState.FadeEvent();
						immediate.fade.from = permanent.value;
						immediate.fade.to = value;
						immediate.fade.time = permanent.fadeTime;
					}
					// The new state starts with an empty variable map, so variables set before
					// this command with background_set_var are dropped.
					permanent.value = value;
				}
				break;
			case "background_effect":
				{
					PermanentState permanent = state.Permanent<PermanentState>();
					permanent.effect = (args.Count > 0) ? args[0] : null;
				}
				break;
			case "background_fade_time":
				{
					float fadeTime = 0;
					// A missing or empty argument sets fade time 0, which turns fading off for
					// later background commands.
					if (args.Count > 0 && string.IsNullOrEmpty(args[0]) == false) {
						fadeTime = ParseFloat(args[0], 0f);
					}
					PermanentState permanent = state.Permanent<PermanentState>();
					permanent.fadeTime = fadeTime;
				}
				break;
			case "background_set_var":
				// Stores into the current background's variable map; a missing second argument
				// stores null, and an empty name is ignored.
				if (args.Count > 0 && string.IsNullOrEmpty(args[0]) == false) {
					Dictionary<string, string> varValues = state.Permanent<PermanentState>().value.variants;
					string varName = args[0];
					string varValue = (args.Count > 1) ? args[1] : null;
					varValues[varName] = varValue;
				}
				break;
			default:
				return false;
			}
			return true;
		}

		/// <summary>
		/// A null state or empty type removes the canvas object. Otherwise the object is added,
		/// reset to white, reordered and given every stored variable.
		/// </summary>
		private void SetBackground(BackgroundState state) {
			if (state == null || string.IsNullOrEmpty(state.type)) {
				CanvasManager.RemoveObject("background");
				return;
			}
			
			CanvasManager.AddObject("background", state.type);
			CanvasManager.SetColor("background", Color.white);
			CanvasManager.Reorder("background");
			foreach(var pair in state.variants) {
				CanvasManager.SetObjectVar("background", pair.Key, pair.Value);
			}
		}
		
		/// <summary>
		/// When playing, a fade in progress jumps straight to its target image; when not playing,
		/// only the fade is dropped and the canvas keeps its current image.
		/// </summary>
		public override void Force(bool playing) {
			if (m_fadeState != FadeState.FADE_NONE) {
				if (playing) {
					SetBackground(m_fadeToBackground);
				}
				m_fadeState = FadeState.FADE_NONE;
			}
		}
		public override void OnUpdate()
		{
			if (m_fadeState != FadeState.FADE_NONE)
			{
				// Because the speed is 2 / time, each half lasts time / 2 seconds; a time of 1.0
				// gives speed 2, so m_fadeTime goes from 1 to 0 in 0.5 s.
				m_fadeTime -= m_fadeSpeed * Time.deltaTime;
				Color color = Color.white;
				switch(m_fadeState) {
				case FadeState.FADE_IN:
					if (m_fadeTime < 0)
					{
						m_fadeTime = 0;
						m_fadeState = FadeState.FADE_NONE;
						color = Color.white;
					}
					else
					{
						// Brightness climbs from black toward white as m_fadeTime drops.
						color = Color.white * (1 - m_fadeTime);
					}
					break;
				case FadeState.FADE_OUT:
					if (m_fadeTime < 0)
					{
						// Midpoint: restart the counter for the fade-in half and show the new
						// image starting at black.
						m_fadeTime = 1;
						m_fadeState = FadeState.FADE_IN;
						SetBackground(m_fadeToBackground);
						color = Color.black;
					}
					else
					{
						color = Color.white * m_fadeTime;
					}
					break;
				}
				// Alpha is forced back to 1, so the fade darkens the color but never makes the
				// sprite transparent.
				color.a = 1;
				CanvasManager.SetColor("background", color);
			}
		}
		
		public override bool IsReady()
		{
			return m_fadeState == FadeState.FADE_NONE;
		}
		
		public override void Init() {
			ChangeEffect();
			m_fadeState = FadeState.FADE_NONE;
		}
		
		public override void ApplyState(CommandEngine engine, SceneStateManager.State state_, SceneStateManager.State applied_)
		{
			PermanentState permanent = state_.Permanent<PermanentState>();
			PermanentState applied = applied_.Permanent<PermanentState>();
			ImmediateState immediate = state_.Immediate<ImmediateState>();
			// The camera effect is reapplied only when it changed; a null or empty effect returns
			// it to the default.
			if (string.Equals(permanent.effect, applied.effect) == false) {
				if (string.IsNullOrEmpty(permanent.effect) == false) {
					ChangeEffect(permanent.effect);
				} else {
					ChangeEffect();
				}
				applied.effect = permanent.effect;
			}
			// While a fade is queued, the image swap is left to the fade code below, but the
			// applied copy is still updated so the next call sees no difference.
			if (string.Equals(permanent.value.type, applied.value.type) == false) {
				if (immediate.fade == null) {
					SetBackground(permanent.value);
				}
				// Cloning keeps the applied copy apart from the permanent object, which later
				// commands replace or mutate.
				applied.value = Clone<BackgroundState>(permanent.value);
			}
			// Only variables that are missing from, or different in, the applied copy are pushed
			// to the canvas.
			foreach(var pair in permanent.value.variants) {
				string value;
				if (applied.value.variants.TryGetValue(pair.Key, out value) && value == pair.Value) {
					continue;
				}
				if (immediate.fade == null) {
					CanvasManager.SetObjectVar("background", pair.Key, pair.Value);
				}
				applied.value.variants[pair.Key] = pair.Value;
			}
			if (immediate.fade != null)
			{
				m_fadeToBackground = Clone<BackgroundState>(immediate.fade.to);
				// With no image before, the new image is shown at black and only fades in;
				// otherwise the old image is shown and fades out first.
				if (string.IsNullOrEmpty(immediate.fade.from.type)) {
					// 페이드 인 시작
					m_fadeState = FadeState.FADE_IN;
					SetBackground(immediate.fade.to);
					CanvasManager.SetColor("background", Color.black);
				} else {
					// 페이드 아웃 시작
					m_fadeState = FadeState.FADE_OUT;
					SetBackground(immediate.fade.from);
				}
				m_fadeTime = 1;
				m_fadeSpeed = 2 / immediate.fade.time;	// 배경 교체가 실행되는 시간이 페이드 펌프 타임의 중간이 됨
			}
		}
		
		/// <summary>
		/// Both state halves are read from the same JSON text.
		/// </summary>
		public override void StateFromJSON (string json, SceneStateManager.State state)
		{
			state.permanent.FromJson<PermanentState>(json);
			state.immediate.FromJson<ImmediateState>(json);
		}
	}
}
