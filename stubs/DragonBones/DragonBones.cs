// Stand-in for the DragonBones Unity runtime: keeps armature, slot, skin and animation names and durations read from the _ske.json data and plays the animations by time; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DragonBones
{
	public delegate void ListenerDelegate<T>(string type, T eventObject);

	public class EventObject
	{
		public const string COMPLETE = "complete";
		public AnimationState animationState;
	}

	public enum AnimationFadeOutMode { SameLayerAndGroup }

	public class AnimationConfig
	{
		public AnimationFadeOutMode fadeOutMode;
		/// <summary>Below 0: the count the data gives; 0 loops.</summary>
		public int playTimes;
		public int layer;
		public bool resetToPose;
		public string name, animation, group;

		public void Clear()
		{
			fadeOutMode = AnimationFadeOutMode.SameLayerAndGroup;
			playTimes = -1;
			layer = 0;
			resetToPose = true;
			name = animation = group = "";
		}
	}

	public class DragonBonesData
	{
		public readonly List<ArmatureData> armatures = new List<ArmatureData>();
	}

	public class ArmatureData
	{
		public string name;
		/// <summary>Slot names with the display shown at start.</summary>
		public readonly List<KeyValuePair<string, int>> slots = new List<KeyValuePair<string, int>>();
		public readonly Dictionary<string, SkinData> skins = new Dictionary<string, SkinData>();
		public readonly Dictionary<string, AnimationData> animations = new Dictionary<string, AnimationData>();
	}

	public class AnimationData
	{
		public string name;
		/// <summary>Seconds of one play.</summary>
		public float duration;
		public int playTimes;
	}

	public class SkinData
	{
		internal readonly Dictionary<string, List<DisplayData>> displays = new Dictionary<string, List<DisplayData>>();

		public List<DisplayData> GetDisplays(string slotName)
		{
			return displays.TryGetValue(slotName, out var list) ? list : new List<DisplayData>();
		}
	}

	public class DisplayData
	{
		public string name;
	}

	public class Slot
	{
		public string name;
		/// <summary>Index into the slot's displays; -1 hides it.</summary>
		public int displayIndex;
	}

	public class TextureAtlasData
	{
		public string imagePath;
		public uint width, height;
	}

	public class UnityTextureAtlasData : TextureAtlasData
	{
		internal bool _disposeEnabled = true;
		public Material texture;
	}

	public class AnimationState
	{
		internal string group;
		int m_played;
		bool m_stopped, m_completed;

		internal AnimationState(AnimationData data, int playTimes, int layer, string group)
		{
			totalTime = data.duration;
			this.playTimes = playTimes;
			this.layer = layer;
			this.group = group ?? "";
		}

		public int playTimes { get; }
		public int layer { get; }
		/// <summary>Seconds of one play.</summary>
		public float totalTime { get; }
		/// <summary>Seconds into the current play.</summary>
		public float currentTime { get; internal set; }
		/// <summary>
		/// The weight is only stored in this stub, whereas in DragonBones it sets how much this
		/// state counts when it is blended with other playing states.
		/// </summary>
		public float weight { get; set; } = 1f;

		public void Stop() { m_stopped = true; }

		/// <summary>Moves on by dt seconds; true when this ends the last play.</summary>
		internal bool Advance(float dt)
		{
			if (m_stopped || m_completed)
				return false;
			currentTime += dt;
			if (currentTime < totalTime)
				return false;
			if (playTimes > 0)
			{
				m_played += totalTime > 0 ? (int)(currentTime / totalTime) : playTimes;
				if (m_played >= playTimes)
				{
					currentTime = totalTime;
					m_completed = true;
					return true;
				}
			}
			currentTime = totalTime > 0 ? currentTime % totalTime : 0f;
			return false;
		}
	}

	public class Animation
	{
		readonly Armature m_armature;
		readonly List<AnimationState> m_states = new List<AnimationState>();

		internal Animation(Armature armature) { m_armature = armature; }

		public bool HasAnimation(string animationName)
		{
			return animationName != null && m_armature.armatureData.animations.ContainsKey(animationName);
		}

		public List<AnimationState> GetStates() { return m_states; }

		public AnimationState Play(string animationName, int playTimes)
		{
			var config = new AnimationConfig();
			config.Clear();
			config.animation = animationName;
			config.playTimes = playTimes;
			return PlayConfig(config);
		}

		/// <summary>Starts the animation, ending the states of the same layer and group; null when there is no such animation.</summary>
		public AnimationState PlayConfig(AnimationConfig config)
		{
			if (!HasAnimation(config.animation))
				return null;
			var data = m_armature.armatureData.animations[config.animation];
			string group = config.group ?? "";
			// The config's fadeOutMode and resetToPose are not read here. States of the same layer
			// and group are dropped at once, whereas DragonBones fades out the states that the
			// mode names over the configured fade time.
			m_states.RemoveAll(s => s.layer == config.layer && s.group == group);
			var state = new AnimationState(data, config.playTimes < 0 ? data.playTimes : config.playTimes, config.layer, group);
			m_states.Add(state);
			return state;
		}

		/// <summary>Shows the animation at progress (0..1) of one play, stopped there.</summary>
		public AnimationState GotoAndStopByProgress(string animationName, float progress)
		{
			var state = Play(animationName, 1);
			if (state != null)
			{
				state.currentTime = state.totalTime * Mathf.Clamp01(progress);
				state.Stop();
			}
			return state;
		}

		internal void AdvanceTime(float passedTime)
		{
			foreach (var state in m_states.ToList())
			{
				// Only the end of the last play raises an event in this stub. DragonBones also
				// sends events such as start, loop complete, and fade in and fade out to the same
				// listeners.
				if (state.Advance(passedTime))
					m_armature.Dispatch(EventObject.COMPLETE, new EventObject { animationState = state });
			}
		}
	}

	public class Armature
	{
		readonly List<Slot> m_slots = new List<Slot>();
		internal readonly List<KeyValuePair<string, ListenerDelegate<EventObject>>> m_listeners = new List<KeyValuePair<string, ListenerDelegate<EventObject>>>();

		internal Armature(ArmatureData data)
		{
			armatureData = data;
			animation = new Animation(this);
			foreach (var s in data.slots)
				m_slots.Add(new Slot { name = s.Key, displayIndex = s.Value });
		}

		public ArmatureData armatureData { get; }
		internal Animation animation { get; }

		public List<Slot> GetSlots() { return m_slots; }

		public void AdvanceTime(float passedTime) { animation.AdvanceTime(passedTime); }

		internal void Dispatch(string type, EventObject e)
		{
			foreach (var l in m_listeners.ToList())
				if (l.Key == type)
					l.Value(type, e);
		}
	}

	/// <summary>The armature on a game object: it advances by the frame's time.</summary>
	public class UnityArmatureComponent : MonoBehaviour
	{
		public Armature armature { get; internal set; }
		public Animation animation => armature.animation;

		public void AddEventListener(string type, ListenerDelegate<EventObject> listener)
		{
			armature.m_listeners.Add(new KeyValuePair<string, ListenerDelegate<EventObject>>(type, listener));
		}

		void Update()
		{
			armature.AdvanceTime(Time.deltaTime);
		}
	}

	public class UnityFactory
	{
		public static readonly UnityFactory factory = new UnityFactory();
		readonly Dictionary<string, DragonBonesData> m_data = new Dictionary<string, DragonBonesData>();

		/// <summary>Reads the armatures of _ske.json data: slots, skins with their display names, animations (duration in frames at the frame rate).</summary>
		public DragonBonesData ParseDragonBonesData(Dictionary<string, object> rawData, string name)
		{
			// The parsed data is not stored, and name is ignored, so BuildArmatureComponent finds
			// it only after AddDragonBonesData. DragonBones' factory adds the parsed data under
			// name by itself.
			if (rawData == null)
				return null;
			var data = new DragonBonesData();
			float frameRate = Num(rawData, "frameRate", 24);
			foreach (var a in List(rawData, "armature"))
			{
				var armature = new ArmatureData { name = Str(a, "name") };
				float rate = Num(a, "frameRate", frameRate);
				foreach (var s in List(a, "slot"))
					armature.slots.Add(new KeyValuePair<string, int>(Str(s, "name"), (int)Num(s, "displayIndex", 0)));
				foreach (var sk in List(a, "skin"))
				{
					var skin = new SkinData();
					foreach (var s in List(sk, "slot"))
						skin.displays[Str(s, "name")] = List(s, "display").Select(d => new DisplayData { name = Str(d, "name") }).ToList();
					armature.skins[Str(sk, "name") ?? ""] = skin;
				}
				foreach (var an in List(a, "animation"))
				{
					var anim = new AnimationData { name = Str(an, "name"), duration = Num(an, "duration", 1) / rate, playTimes = (int)Num(an, "playTimes", 1) };
					armature.animations[anim.name] = anim;
				}
				data.armatures.Add(armature);
			}
			return data;
		}

		public void AddDragonBonesData(DragonBonesData data, string name)
		{
			m_data[name] = data;
		}

		public TextureAtlasData ParseTextureAtlasData(Dictionary<string, object> rawData, object textureAtlas, string name)
		{
			// textureAtlas and name are ignored, and nothing is loaded or kept. DragonBones also
			// reads the sub-textures and adds the atlas to the factory under name.
			if (rawData == null)
				return null;
			return new UnityTextureAtlasData { imagePath = Str(rawData, "imagePath"), width = (uint)Num(rawData, "width", 0), height = (uint)Num(rawData, "height", 0) };
		}

		/// <summary>A new game object with the named armature (the first one when no name is given); null when the data has none.</summary>
		public UnityArmatureComponent BuildArmatureComponent(string armatureName, string dragonBonesName)
		{
			// A null dragonBonesName gives null in this stub, whereas DragonBones then searches
			// every added data set for the armature.
			if (dragonBonesName == null || !m_data.TryGetValue(dragonBonesName, out var data))
				return null;
			var armature = string.IsNullOrEmpty(armatureName) ? data.armatures.FirstOrDefault() : data.armatures.Find(a => a.name == armatureName);
			if (armature == null)
				return null;
			var component = new GameObject(armature.name).AddComponent<UnityArmatureComponent>();
			component.armature = new Armature(armature);
			return component;
		}

		public void Clear(bool disposeData)
		{
			// disposeData is ignored and only the parsed data is forgotten. DragonBones also drops
			// its texture atlases and, when the flag is set, disposes of what it removes.
			m_data.Clear();
		}

		static string Str(Dictionary<string, object> d, string key) => d.TryGetValue(key, out var v) && v != null ? v.ToString() : null;
		static float Num(Dictionary<string, object> d, string key, float def) => d.TryGetValue(key, out var v) && v != null ? Convert.ToSingle(v, System.Globalization.CultureInfo.InvariantCulture) : def;
		static IEnumerable<Dictionary<string, object>> List(Dictionary<string, object> d, string key)
			=> d.TryGetValue(key, out var v) && v is List<object> l ? l.OfType<Dictionary<string, object>>() : Enumerable.Empty<Dictionary<string, object>>();
	}

	internal static class UnityFactoryHelper
	{
		/// <summary>The atlas image beside the atlas data, as a Resources path: below any "Resources/" folder, without extension.</summary>
		internal static string GetTextureAtlasImagePath(string textureAtlasJSONPath, string textureAtlasImageName)
		{
			string path = textureAtlasJSONPath ?? "";
			int res = path.LastIndexOf("Resources/");
			if (res >= 0)
				path = path.Substring(res + "Resources/".Length);
			int slash = path.LastIndexOf('/');
			string image = (slash >= 0 ? path.Substring(0, slash + 1) : "") + textureAtlasImageName;
			int dot = image.LastIndexOf('.');
			return dot > image.LastIndexOf('/') ? image.Substring(0, dot) : image;
		}

		internal static Material GenerateMaterial(string shaderName, string materialName, Texture texture)
		{
			return new Material(Shader.Find(shaderName)) { name = materialName, mainTexture = texture };
		}
	}
}
