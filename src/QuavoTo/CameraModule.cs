/*
 * Turns camera script commands into scene state and then drives the on-screen camera from that
 * state. ApplyCommandToState records the wanted location, screen effect and any timed move in the
 * permanent and immediate state. ApplyState compares that state with the applied copy and pushes
 * only the differences to CanvasManager and CameraManager. OnUpdate then advances a timed move
 * frame by frame. IsReady reports false until the move finishes, and Force can end the move early.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace QuavoTo {

public class CameraModule: ModuleBase<CameraModule>
{
	public CameraModule()
		: base()
	{
	}
	public override void Init()
	{
		// Starts from a default Location, which also clears any remembered location id.
		SetCameraLocation(new Location());
	}
	public override int GetOrder()
	{
		return 1000;
	}

	public override bool ApplyCommandToState(string name,
		List<string> args, SceneStateManager.State state, CommandEngine engine)
	{
		switch (name) {
		case "camera_effect":
			{
				Dictionary<string, string> arg_map = NamedArgs(args,
					0,
					new string[] { "camera", "effect" });
				string effect;
				string camera;
				// Effect and camera must both be present; if either is missing, both are cleared,
				// which turns the effect off.
				if (!arg_map.TryGetValue("effect", out effect)
					||		
					!arg_map.TryGetValue("camera", out camera)) {
					camera = null;
					effect = null;
				}
				state.Permanent<PermanentState>().effect = effect;
				state.Permanent<PermanentState>().effectCamera = camera;
			}
			break;
		case "camera_move":
			{
				float time = 0.0f;
				string ease = null;
				Location location = new Location();
				foreach (var kv in NamedArgs(args, 0, new string[] { "x", "y", "scale", "time" })) {
					// Location keys such as x, y and scale are used up here. Only the remaining
					// keys reach the time and ease checks.
					if (location.ParseKey(kv.Key, kv.Value)) {
						continue;
					}
					if (kv.Key == "time") {
						time = ParseFloat(kv.Value, 0f);
					}
					else if (kv.Key == "ease") {
						ease = kv.Value;
					}
				}
				if (time > 0) {
					ImmediateState.MoveEvent move_event = new ImmediateState.MoveEvent();
					move_event.from = state.Permanent<PermanentState>().location.Clone();
					move_event.to = location.Clone();
					move_event.time = time;
					move_event.ease = ease;
					state.Immediate<ImmediateState>().move = move_event;
				}
				else {
					state.Immediate<ImmediateState>().move = null;
				}
				state.Permanent<PermanentState>().location = location;
			}
			break;
		default:
			return false;
		}
		return true;
	}

	public override bool IsReady()
	{
		return m_move == null;
	}
	public override void Force(bool playing)
	{
		if (playing && m_move != null) {
			SetCameraLocation(m_move.to);
		}
		m_move = null;
	}
	public override void OnUpdate()
	{
		if (m_move != null) {
			// Here time holds progress from 0 to 1, not seconds. For example, a 2-second move
			// gives m_moveSpeed 0.5, so at a deltaTime of 0.016 progress grows by 0.008 each frame
			// and reaches 1 after about 2 seconds.
			m_move.time += m_moveSpeed * Time.deltaTime;
			SetCameraLocation(Location.Lerp(m_move.from, m_move.to, m_move.time, m_move.ease));
			if (m_move.time >= 1.0f) {
				m_move = null;
			}
		}
		else {
			// With no move running, an id-based location is looked up again every frame, so the
			// camera follows whatever that id resolves to.
			if (m_cameraPosID != null) {
				Location location = Location.LocationFromId(m_cameraPosID);
				SetCameraLocation(location.GetPos(), location.scale);
			}
		}
	}
	
	private void SetCameraLocation(Location l)
	{
		// Remembering the id, or null for a plain position, decides whether OnUpdate keeps
		// tracking it.
		m_cameraPosID = l.id;
		if (l.id != null) {
			l = Location.LocationFromId(l.id);
		}
		SetCameraLocation(l.GetPos(), l.scale);
	}
	private void SetCameraLocation(Vector2 pos, float scale)
	{
		// The position is multiplied by scale: pos (10,4) at scale 2 gives CameraPos (20,8).
		CanvasManager.CameraPos = pos * scale;
		CanvasManager.CameraScale = scale;
	}
	
	public override void ApplyState(CommandEngine engine, SceneStateManager.State state_, SceneStateManager.State applied_)
	{
		PermanentState state = state_.Permanent<PermanentState>();
		PermanentState applied = applied_.Permanent<PermanentState>();
		{
			// カメラ位置
			if (!state.location.Compare(applied.location)) {
				// A direct location change cancels any running move before the jump.
				m_move = null;
				SetCameraLocation(state.location);
				applied.location = state.location.Clone();
			}
		}
		{
			// 画面エフェクト
			if (state.effect != applied.effect
				|| state.effectCamera != applied.effectCamera) {
				// When the effect moves to another camera, the old camera is first reset to
				// NORMAL, but only if its old effect was not already NORMAL. Camera names that do
				// not parse are ignored.
				if (state.effectCamera != applied.effectCamera
					&& EffectFromString(applied.effect) != CameraManager.EFFECT_TYPE.NORMAL) {
					try {
						CameraManager.CAMERA_TYPE e = (CameraManager.CAMERA_TYPE)
						Enum.Parse(typeof(CameraManager.CAMERA_TYPE),
							applied.effectCamera.ToUpper());
						CameraManager.Instance.
						EffectOn(e, CameraManager.EFFECT_TYPE.NORMAL);
					}
					catch (Exception) {
					}
				}
				if (!string.IsNullOrEmpty(state.effectCamera)) {
					try {
						CameraManager.CAMERA_TYPE e = (CameraManager.CAMERA_TYPE)
						Enum.Parse(typeof(CameraManager.CAMERA_TYPE),
							state.effectCamera.ToUpper());
						CameraManager.Instance.
						EffectOn(e, EffectFromString(state.effect));
					}
					catch (Exception) {
					}
				}
				applied.effect = state.effect;
				applied.effectCamera = state.effectCamera;
			}
		}
		ImmediateState immediate = state_.Immediate<ImmediateState>();
		if (immediate.move != null) {
			// カメラ移動
			m_move = immediate.move;
			m_moveSpeed = 1.0f / immediate.move.time;
			m_move.time = 0.0f;
			SetCameraLocation(immediate.move.from);
		}
	}
	private CameraManager.EFFECT_TYPE EffectFromString(string name)
	{
		// A null, empty or unknown name falls back to NORMAL. Otherwise the upper-cased name is
		// parsed as an enum value.
		CameraManager.EFFECT_TYPE e
			= CameraManager.EFFECT_TYPE.NORMAL;
		if (string.IsNullOrEmpty(name)) {
			return e;
		}
		try {
			e = (CameraManager.EFFECT_TYPE)
			Enum.Parse(typeof(CameraManager.EFFECT_TYPE), name.ToUpper());
		}
		catch (Exception) {
		}
		return e;
	}

	public override void StateFromJSON(string json, SceneStateManager.State state)
	{
		state.permanent.FromJson<PermanentState>(json);
		state.immediate.FromJson<ImmediateState>(json);
	}
	
	internal class PermanentState: SceneStateManager.StatePrototype 
	{
		public PermanentState() : base()
		{
		}
		public string GetName()
		{
			return "camera";
		}
		public string effect;
		public string effectCamera;
		public Location location = new Location();
	}

	internal class ImmediateState: SceneStateManager.StatePrototype 
	{
		public ImmediateState() : base()
		{
		}
		public string GetName()
		{
			return "camera";
		}
		public class MoveEvent
		{
			public Location from;
			public Location to;
			public float time;
			public string ease;
		}
		public MoveEvent move;
	}

	private ImmediateState.MoveEvent m_move = null;
	private float m_moveSpeed;
	string m_cameraPosID = null;
}

}
