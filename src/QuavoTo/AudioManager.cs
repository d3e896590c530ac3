using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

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
		static readonly Dictionary<string, float> s_volumes = new Dictionary<string, float>();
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

		/// <summary>The channel's volume, 1 until set.</summary>
		public static float GetVolume(string channel)
		{
			float volume;
			return s_volumes.TryGetValue(channel, out volume) ? volume : 1f;
		}

		/// <summary>Sets the channel's volume, for the sounds it plays and those it plays later.</summary>
		public static void SetVolume(string channel, AudioGroup.GroupType group, float volume)
		{
			s_volumes[channel] = volume;
			Group(group).SetVolume(channel, volume);
		}

		/// <summary>Gives the video player an AudioSource of its own to play its sound through.</summary>
		public static void setVideoAudioSource(VideoPlayer player)
		{
			player.SetTargetAudioSource(0, player.gameObject.AddComponent<AudioSource>());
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
