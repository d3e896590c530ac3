/*
 * Keeps a named, ordered list of canvas objects in the permanent scene state and mirrors it onto
 * CanvasManager. ApplyCommandToState edits the list in response to canvas_* commands. ApplyState
 * passes CompareListStates callbacks for adding, updating, reordering and removing objects. These
 * callbacks turn each difference between the wanted and applied lists into CanvasManager calls and
 * keep the applied copy in step.
 */
using System;
using System.Collections.Generic;

namespace QuavoTo {
public class CanvasModule: ModuleBase<CanvasModule>
{
	internal class PermanentState: SceneStateManager.StatePrototype 
	{
		public PermanentState() : base()
		{
		}
		public string GetName()
		{
			return "canvas";
		}
		public ObjectList<ObjectState> objects = new ObjectList<ObjectState>();
	}
	/// <summary>
	/// The wanted setup of one canvas object. Keys in variants that are not otherwise recognised
	/// are passed to CanvasManager.SetObjectVar.
	/// </summary>
	public class ObjectState
	{
		public Location location = new Location();
		public string type;
		public string effect;
		public string animation;
		public bool animationLoop;
		public Dictionary<string, string> variants = new Dictionary<string, string>();
	}
	
	public CanvasModule()
	{
	}
	public override void Init()
	{
	}

	public override bool ApplyCommandToState(string cmd, List<string> args, SceneStateManager.State state, CommandEngine engine)
	{
		switch (cmd) {
		case "canvas_clear":
			state.Permanent<PermanentState>().objects.Clear();
			break;
		case "canvas_add":
			{
				ObjectState data = new ObjectState();
				string name = null;
				foreach (var kv in NamedArgs(args,
					0,
					new string[] { "name", "type", "x", "y", "scale" })) {
					// Location keys are used up first. anim turns on looping, and any other key
					// becomes a variant.
					if (data.location.ParseKey(kv.Key, kv.Value)) {
						continue;
					}
					else if (kv.Key == "type") {
						data.type = kv.Value;
					}
					else if (kv.Key == "name") {
						name = kv.Value;
					}
					else if (kv.Key == "anim") {
						data.animation = kv.Value;
						data.animationLoop = true;
					}
					else {
						data.variants[kv.Key] = kv.Value;
					}
				}
				// An add without a type acts as a removal by name.
				if (string.IsNullOrEmpty(data.type)) {
					if (!string.IsNullOrEmpty(name)) {
						state.Permanent<PermanentState>().objects.Remove(name);
					}
				}
				else {
					// An unnamed object is stored under its type, so two unnamed adds of the same
					// type share one entry.
					if (string.IsNullOrEmpty(name)) {
						name = data.type;
					}
					state.Permanent<PermanentState>().objects.Set(name, data);
				}
			}
			break;
		case "canvas_set_var":
			// Needs the object name plus at least one more argument. An unknown name is ignored
			// and still counts as handled.
			if (args.Count > 1 && !string.IsNullOrEmpty(args[0])) {
				ObjectState v = state.Permanent<PermanentState>().objects.Get(args[0]);
				if (v == null) {
					break;
				}
				foreach (var kv in NamedArgs(args, 1)) {
					v.variants[kv.Key] = kv.Value;
				}
			}
			break;
		case "canvas_reorder":
			{
				ObjectList<ObjectState> ol = state.Permanent<PermanentState>().objects;
				Dictionary<string, string> arg_map = NamedArgs(args, 0, new string[] { "before", "after" });
				{
					string key1, key2;
					// The before/after pair, back and front are checked independently, so one
					// command can apply all three, in that order.
					if (arg_map.TryGetValue("before", out key1)
						&& arg_map.TryGetValue("after", out key2)) {
						ol.Reorder(key1, key2);
					}
				}
				{
					string key;
					if (arg_map.TryGetValue("back", out key)) {
						ol.Reorder(key, null);
					}
				}
				{
					string key;
					if (arg_map.TryGetValue("front", out key)) {
						ol.Reorder(null, key);
					}
				}
			}
			break;
		case "canvas_animation":
			if (args.Count > 1 && !string.IsNullOrEmpty(args[0])) {
				ObjectState v = state.Permanent<PermanentState>().objects.Get(args[0]);
				if (v == null) {
					break;
				}
				v.animation = args[1];
				// A missing third argument means looping. Otherwise ParseBool reads it, with false
				// as the fallback.
				v.animationLoop = args.Count <= 2 || ParseBool(args[2], false);
			}
			break;
		case "canvas_remove":
			if (args.Count > 0 && !string.IsNullOrEmpty(args[0])) {
				state.Permanent<PermanentState>().objects.Remove(args[0]);
			}
			break;
		default:
			return false;
		}
		return true;
	}

	public override void ApplyState(CommandEngine engine, SceneStateManager.State state_, SceneStateManager.State applied_)
	{
		PermanentState state = state_.Permanent<PermanentState>();
		PermanentState applied = applied_.Permanent<PermanentState>();

		bool updateOrder = false;
		Action<string, ObjectState> add = (name, c) => {
			CanvasManager.AddObject(name, c.type);
			c.location.Apply(name);
			foreach (var kv in c.variants) {
				CanvasManager.SetObjectVar(name, kv.Key, kv.Value);
			}
			if (!string.IsNullOrEmpty(c.effect)) {
				CanvasManager.SetEffect(name, c.effect);
			}
			if (!string.IsNullOrEmpty(c.animation)) {
				// Passes 0 for a looping animation and 1 for a one-shot animation.
				CanvasManager.SetAnim(name, c.animation, c.animationLoop ? 0 : 1, 0,
					null);
			}
		};
		CompareListStates(state.objects, applied.objects, add, (name, c, a) => {
			// A type change removes and re-adds the object, replaces the applied entry with a
			// clone and flags the order for reapplying.
			if (c.type != a.type) {
				CanvasManager.RemoveObject(name);
				add(name, c);
				applied.objects.Set(name, Clone(c));
				updateOrder = true;
				return;
			}
			if (!c.location.Compare(a.location)) {
				c.location.Apply(name);
				a.location = c.location.Clone();
			}
			if (c.effect != a.effect) {
				CanvasManager.SetEffect(name, c.effect);
				a.effect = c.effect;
			}
			// A changed animation name restarts the animation and copies the loop flag, so the
			// loop-only check below sees no difference.
			if (!string.Equals(c.animation, a.animation)) {
				CanvasManager.SetAnim(name, c.animation, c.animationLoop ? 0 : 1, 0,
					null);
				a.animation = c.animation;
				a.animationLoop = c.animationLoop;
			}
			if (a.animationLoop != c.animationLoop) {
				if (!string.IsNullOrEmpty(c.animation)) {
					CanvasManager.SetAnim(name, c.animation, c.animationLoop ? 0 : 1, 0,
						null);
				}
				a.animationLoop = c.animationLoop;
			}
			// Only keys present in the wanted variants are pushed. Keys that exist only in the
			// applied copy are left as they are.
			foreach (var kv in c.variants) {
				string v;
				if (a.variants.TryGetValue(kv.Key, out v) && string.Equals(v, kv.Value)) {
					continue;
				}
				CanvasManager.SetObjectVar(name, kv.Key, kv.Value);
				a.variants[kv.Key] = kv.Value;
			}
			return;
		}, (back, front) => {
			CanvasManager.Reorder(back, front);
			return;
		}, (name) => {
			CanvasManager.RemoveObject(name);
		});
		// Reapplies the order from adjacent pairs of the applied list. For [a,b,c] it calls
		// Reorder(a,b) and then Reorder(b,c).
		if (updateOrder && applied.objects.list.Count > 0) {
			for (int i = 1; i < applied.objects.list.Count; i++) {
				var prev = applied.objects.list[i - 1];
				CanvasManager.Reorder(prev.Key, applied.objects.list[i].Key);
			}
		}
	}

	public override void StateFromJSON(string json, SceneStateManager.State state)
	{
		// Only permanent state is loaded, because this module keeps no immediate state.
		state.permanent.FromJson<PermanentState>(json);
	}
}

}
