// Stand-in for the Unity engine: UnityEngine.Video. A VideoClip is a movie file's length (an MP4's movie header is read);
// a VideoPlayer plays it by game time from when it is enabled (playOnAwake) and raises loopPointReached at its end.
// Nothing is drawn.
using System;
using System.IO;

namespace UnityEngine.Video
{
	public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }
	public enum VideoAspectRatio { NoScaling = 0, FitVertically = 1, FitHorizontally = 2, FitInside = 3, FitOutside = 4, Stretch = 5 }
	public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }

	public partial class VideoClip : Object
	{
		public double length { get; private set; }

		/// <summary>The length from the movie header ("mvhd": time scale and duration), 0 without one.</summary>
		internal static VideoClip FromFile(string file)
		{
			var data = File.ReadAllBytes(file);
			var clip = new VideoClip { name = Path.GetFileNameWithoutExtension(file) };
			for (int i = 4; i + 24 <= data.Length; i++)
			{
				if (data[i] != 'm' || data[i + 1] != 'v' || data[i + 2] != 'h' || data[i + 3] != 'd')
					continue;
				uint scale = BigEndian(data, i + 16), duration = BigEndian(data, i + 20);
				clip.length = scale > 0 ? (double)duration / scale : 0;
				break;
			}
			return clip;
		}

		static uint BigEndian(byte[] d, int at) => (uint)(d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3]);
	}

	public partial class VideoPlayer : MonoBehaviour
	{
		public delegate void EventHandler(VideoPlayer source);
		public event EventHandler loopPointReached;

		float m_start;
		bool m_playing;
		AudioSource m_audio;

		public VideoClip clip { get; set; }
		public bool playOnAwake { get; set; } = true;
		public VideoRenderMode renderMode { get; set; }
		public VideoAspectRatio aspectRatio { get; set; }
		public VideoAudioOutputMode audioOutputMode { get; set; }
		public bool isPlaying => m_playing;

		public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => m_audio = source;

		public void Play()
		{
			if (clip == null)
				return;
			m_start = Time.time;
			m_playing = true;
		}

		public void Stop() => m_playing = false;

		void OnEnable()
		{
			if (playOnAwake)
				Play();
		}

		void Update()
		{
			if (!m_playing || Time.time - m_start < clip.length)
				return;
			m_playing = false;
			loopPointReached?.Invoke(this);
		}
	}
}
