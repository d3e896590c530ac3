using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
	/// <summary>
	/// One group of sounds: an AudioSource object per clip played, named after its channel, faded by game time and
	/// removed once silent or finished.
	/// </summary>
	public class AudioGroup : MonoBehaviour
	{
		public enum GroupType { BGM, SFX, VOICE }

		public GroupType type;

		class Fade
		{
			public float from, to, start, time;
		}

		readonly Dictionary<AudioSource, Fade> m_fades = new Dictionary<AudioSource, Fade>();

		public void Play(AudioClip clip, string channel, AudioManager.PlayMode mode, float fade)
		{
			if (mode == AudioManager.PlayMode.REPEAT)
			{
				foreach (AudioSource playing in Sources(channel))
				{
					if (playing.clip == clip && playing.loop && playing.isPlaying && !m_fades.ContainsKey(playing))
						return;
				}
				Stop(channel, fade);
			}
			AudioSource source = transform.AddChildGameObjectComponent<AudioSource>(channel);
			source.clip = clip;
			source.loop = mode == AudioManager.PlayMode.REPEAT;
			source.volume = fade > 0f ? 0f : AudioManager.GetVolume(channel);
			source.Play();
			if (fade > 0f)
				m_fades[source] = new Fade { from = 0f, to = AudioManager.GetVolume(channel), start = Time.time, time = fade };
		}

		/// <summary>The channel's sounds go to that volume (those fading in, once faded in).</summary>
		public void SetVolume(string channel, float volume)
		{
			foreach (AudioSource source in Sources(channel))
			{
				Fade fade;
				if (!m_fades.TryGetValue(source, out fade))
					source.volume = volume;
				else if (fade.to > 0f)
					fade.to = volume;
			}
		}

		/// <summary>Stops the channel's sounds (all of them for a null channel), fading them out over fade seconds.</summary>
		public void Stop(string channel, float fade)
		{
			foreach (AudioSource source in Sources(channel))
			{
				if (fade > 0f)
					m_fades[source] = new Fade { from = source.volume, to = 0f, start = Time.time, time = fade };
				else
					Remove(source);
			}
		}

		List<AudioSource> Sources(string channel)
		{
			var sources = new List<AudioSource>();
			foreach (Transform child in transform)
			{
				AudioSource source = child.GetComponent<AudioSource>();
				if (source != null && (channel == null || child.name == channel))
					sources.Add(source);
			}
			return sources;
		}

		void Remove(AudioSource source)
		{
			m_fades.Remove(source);
			source.Stop();
			Destroy(source.gameObject);
		}

		void Update()
		{
			foreach (var kv in new List<KeyValuePair<AudioSource, Fade>>(m_fades))
			{
				Fade f = kv.Value;
				float k = Mathf.Clamp01((Time.time - f.start) / f.time);
				kv.Key.volume = Mathf.Lerp(f.from, f.to, k);
				if (k >= 1f)
				{
					if (f.to <= 0f)
						Remove(kv.Key);
					else
						m_fades.Remove(kv.Key);
				}
			}
			foreach (AudioSource source in Sources(null))
			{
				if (!source.isPlaying && !m_fades.ContainsKey(source))
					Remove(source);
			}
		}
	}
}
