using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace QuavoTo
{
	/// <summary>
	/// The scene state the script builds (current) and the one last shown (applied). Each module keeps a permanent
	/// part (what stays on screen) and an immediate part (one-shot events, cleared after each apply), both under the
	/// module's state name. Applying hands every registered module, in GetOrder order, the wanted and the applied state.
	/// </summary>
	public static class SceneStateManager
	{
		public interface Module
		{
			void Force(bool playing);
			void Init();
			bool IsReady();
			void ApplyState(CommandEngine engine, State state, State applied);
			void StateFromJSON(string json, State state);
			int GetOrder();
		}

		public interface StatePrototype
		{
			string GetName();
		}

		/// <summary>One part of a state: a prototype object for each module, made on first use.</summary>
		public class Parts
		{
			internal readonly Dictionary<Type, StatePrototype> m_parts = new Dictionary<Type, StatePrototype>();

			public T Get<T>() where T : StatePrototype, new()
			{
				StatePrototype part;
				if (!m_parts.TryGetValue(typeof(T), out part))
					m_parts[typeof(T)] = part = new T();
				return (T)part;
			}

			/// <summary>
			/// Reads this part's object from the state JSON: the object under its state name, when it holds a field
			/// of this part (the permanent and immediate parts of a module share the object).
			/// </summary>
			public void FromJson<T>(string json) where T : StatePrototype, new()
			{
				m_parts.Remove(typeof(T));
				JsonData data = JsonHelper.FromJson(json);
				string name = new T().GetName();
				if (data != null && data.IsObject && data.Keys.Contains(name) && data[name].IsObject
					&& data[name].Keys.Any(key => typeof(T).GetField(key) != null))
					m_parts[typeof(T)] = JsonHelper.FromJson<T>(data[name].ToJson());
			}

			public void Clear()
			{
				m_parts.Clear();
			}
		}

		public class State
		{
			public Parts permanent = new Parts();
			public Parts immediate = new Parts();

			public T Permanent<T>() where T : StatePrototype, new()
			{
				return permanent.Get<T>();
			}

			public T Immediate<T>() where T : StatePrototype, new()
			{
				return immediate.Get<T>();
			}

			public void ClearImmediate()
			{
				immediate.Clear();
			}

			/// <summary>{ "name": { permanent fields..., immediate fields... }, ... } with the names in order.</summary>
			public string ToJson()
			{
				JsonData root = new JsonData();
				root.SetJsonType(JsonType.Object);
				foreach (Parts parts in new[] { permanent, immediate })
				{
					foreach (StatePrototype part in parts.m_parts.Values.OrderBy(p => p.GetName(), StringComparer.Ordinal))
					{
						string name = part.GetName();
						if (!root.Keys.Contains(name))
						{
							root[name] = new JsonData();
							root[name].SetJsonType(JsonType.Object);
						}
						JsonData data = JsonHelper.FromJson(JsonHelper.ToJson(part));
						foreach (string key in data.Keys)
							root[name][key] = data[key];
					}
				}
				return root.ToJson();
			}

			/// <summary>Replaces both parts with those read from the JSON, each module reading its own.</summary>
			public void FromJson(string json)
			{
				permanent.Clear();
				immediate.Clear();
				foreach (Module module in s_modules.ToArray())
					module.StateFromJSON(json, this);
			}
		}

		static readonly List<Module> s_modules = new List<Module>();
		static State s_state = new State();
		static State s_applied = new State();
		static bool s_applyRequested;

		public static void RegisterModule(Module module)
		{
			if (s_modules.Contains(module))
				return;
			s_modules.Add(module);
			// Stable sort by order: modules of equal order keep their registration order.
			var sorted = new List<Module>(s_modules);
			s_modules.Sort((a, b) => a.GetOrder() != b.GetOrder() ? a.GetOrder().CompareTo(b.GetOrder()) : sorted.IndexOf(a).CompareTo(sorted.IndexOf(b)));
			module.Init();
		}

		public static void UnregisterModule(Module module)
		{
			s_modules.Remove(module);
		}

		/// <summary>Modules start over, and the applied state with them (nothing is shown yet).</summary>
		public static void Init()
		{
			s_applied = new State();
			s_applyRequested = false;
			foreach (Module module in s_modules.ToArray())
				module.Init();
		}

		public static void ResetState()
		{
			s_state = new State();
		}

		public static State GetState()
		{
			return s_state;
		}

		public static State GetAppliedState()
		{
			return s_applied;
		}

		public static void ApplyState(CommandEngine engine)
		{
			ApplyState(engine, s_state);
		}

		/// <summary>Brings the screen (and the applied state) to the given state; its one-shot part is used up.</summary>
		public static void ApplyState(CommandEngine engine, State state)
		{
			s_applyRequested = false;
			foreach (Module module in s_modules.ToArray())
				module.ApplyState(engine, state, s_applied);
			state.ClearImmediate();
		}

		public static void RequestApply()
		{
			s_applyRequested = true;
		}

		public static bool IsApplyRequested()
		{
			return s_applyRequested;
		}

		/// <summary>True while some module still plays something the script must wait for.</summary>
		public static bool Busy()
		{
			foreach (Module module in s_modules)
			{
				if (!module.IsReady())
					return true;
			}
			return false;
		}
	}
}
