// Stand-in for the Unity engine: AudioSource, which plays a clip by game time (no sound is made).
namespace UnityEngine
{
	public partial class AudioSource : Behaviour
	{
		float m_start;
		bool m_playing;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1f;

		/// <summary>Playing until stopped when looping, else until the clip's length has passed.</summary>
		public bool isPlaying => m_playing && clip != null && (loop || Time.time - m_start < clip.length);

		public void Play()
		{
			m_start = Time.time;
			m_playing = true;
		}

		public void Stop() => m_playing = false;
	}
}
