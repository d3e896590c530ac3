/*
 * Builds AudioClips from bytes fetched through ResourcesProvider. The decoder is chosen from the
 * leading magic bytes, and anything unrecognized is treated as mp3. Clips are cached in the shared
 * LRU with an optional entry limit.
 */
using UnityEngine;
using System.IO;

namespace QuavoTo
{

	public class SharedSounds : SharedResources<AudioClip>
	{
		protected int m_limitCount = 0; // <= 0 for no limitation

		protected override bool ResourceLoad(string name, ref AudioClip clip)
		{
			byte[] data = ResourcesProvider.LoadData(name);
			if (data == null)
				return false;

			RuntimeAudioClipLoader.AudioFormat fmt;
			if (CheckMagic(data, "OggS"))
			{
				fmt = RuntimeAudioClipLoader.AudioFormat.ogg;
			}
			else if (CheckMagic(data, "RIFF"))
			{
				fmt = RuntimeAudioClipLoader.AudioFormat.wav;
			}
			else if (CheckMagic(data, "FORM"))
			{ // aiff universal audio file format
				fmt = RuntimeAudioClipLoader.AudioFormat.aiff;
			}
			else
			{
				// Data with no known header falls back to mp3 decoding rather than failing here.
				fmt = RuntimeAudioClipLoader.AudioFormat.mp3;
			}

			MemoryStream stream = new MemoryStream(data);
			bool _3d = true; //	3d or 2d sound
			try
			{
				// The same flag is passed for both 3D-related arguments of the loader.
				clip = RuntimeAudioClipLoader.Manager.Load(stream, fmt, name, _3d, _3d, true);
			}
			catch (System.ArgumentException)
			{
				// An ArgumentException from the loader is reported as a failed load instead of
				// being thrown.
				return false;
			}
			return clip != null;
		}

		// get or set limit count
		public int LimitCount
		{
			// Lowering the limit evicts the oldest entries immediately.
			set { m_limitCount = value; UnloadLeastUsed(); }
			get { return m_limitCount; }
		}

		protected override bool IsCacheFull()
		{
			return m_limitCount > 0 && m_lru.Count >= m_limitCount;
		}
	}

}
