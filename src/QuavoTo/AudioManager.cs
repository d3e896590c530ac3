using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
	/// <summary>
	/// Plays clips on named channels of three groups (music, effects, voices), with fades in and out.
	/// </summary>
	public static class AudioManager
	{
		/// <summary>REPEAT loops one clip on the channel in place of the one before; ADD plays one more clip once.</summary>
		public enum PlayMode { REPEAT, ADD }

		static GameObject s_root;
		static readonly Dictionary<AudioGroup.GroupType, AudioGroup> s_groups = new Dictionary<AudioGroup.GroupType, AudioGroup>();

		static AudioGroup Group(AudioGroup.GroupType type)
		{
			if (s_root == null)
			{
				s_root = new GameObject("AudioManager");
				Object.DontDestroyOnLoad(s_root);
				s_groups.Clear();
			}
			AudioGroup group;
			if (!s_groups.TryGetValue(type, out group))
			{
				group = s_root.transform.AddChildGameObjectComponent<AudioGroup>(type.ToString());
				group.type = type;
				s_groups[type] = group;
			}
			return group;
		}

		/// <summary>A null clip plays nothing.</summary>
		public static void Play(AudioClip clip, string channel, PlayMode mode, AudioGroup.GroupType group, float fade = 0f)
		{
			if (clip != null)
				Group(group).Play(clip, channel, mode, fade);
		}

		public static void Stop(AudioGroup.GroupType group, string channel, float fade)
		{
			Group(group).Stop(channel, fade);
		}

		public static void StopAll(float fade)
		{
			foreach (AudioGroup.GroupType type in System.Enum.GetValues(typeof(AudioGroup.GroupType)))
				Group(type).Stop(null, fade);
		}
	}
}
