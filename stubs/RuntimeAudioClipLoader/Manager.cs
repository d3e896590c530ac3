// Plain stand-in of the RuntimeAudioClipLoader audio decoder: makes an AudioClip of the sound's real length (WAV and Ogg headers read, other formats sized at 128 kbit/s); no samples are decoded.
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace RuntimeAudioClipLoader
{
	public enum AudioFormat { unknown, wav, mp3, ogg, aiff }

	public static class Manager
	{
		/// <summary>A clip named name for the sound in dataStream; ArgumentException when a WAV or Ogg stream is malformed.</summary>
		public static AudioClip Load(Stream dataStream, AudioFormat audioFormat, string unityAudioClipName, bool doStream = false, bool loadInBackground = true, bool diposeDataStreamIfNotNeeded = true)
		{
			var data = new byte[dataStream.Length - dataStream.Position];
			dataStream.ReadExactly(data, 0, data.Length);
			if (diposeDataStreamIfNotNeeded)
				dataStream.Dispose();
			switch (audioFormat)
			{
				case AudioFormat.wav: return LoadWav(data, unityAudioClipName);
				case AudioFormat.ogg: return LoadOgg(data, unityAudioClipName);
				default: return AudioClip.Create(unityAudioClipName, (int)(data.Length / 16000L * 44100L), 2, 44100, doStream);
			}
		}

		static AudioClip LoadWav(byte[] data, string name)
		{
			int channels = 0, frequency = 0, bits = 0;
			for (int p = 12; p + 8 <= data.Length;)
			{
				string id = Encoding.ASCII.GetString(data, p, 4);
				int size = BitConverter.ToInt32(data, p + 4);
				if (id == "fmt " && p + 24 <= data.Length)
				{
					channels = BitConverter.ToInt16(data, p + 10);
					frequency = BitConverter.ToInt32(data, p + 12);
					bits = BitConverter.ToInt16(data, p + 22);
				}
				else if (id == "data" && channels > 0 && bits > 0)
				{
					size = Math.Min(size, data.Length - p - 8);
					return AudioClip.Create(name, size / (channels * bits / 8), channels, frequency, false);
				}
				p += 8 + size + (size & 1);
			}
			throw new ArgumentException("wav: no fmt or data chunk");
		}

		/// <summary>Channels and rate from the Vorbis identification header, length from the last page's granule position.</summary>
		static AudioClip LoadOgg(byte[] data, string name)
		{
			int id = IndexOf(data, "\u0001vorbis", 0);
			if (id < 0 || id + 16 > data.Length)
				throw new ArgumentException("ogg: no vorbis header");
			int channels = data[id + 11], frequency = BitConverter.ToInt32(data, id + 12);
			long samples = 0;
			for (int p = IndexOf(data, "OggS", 0); p >= 0 && p + 14 <= data.Length; p = IndexOf(data, "OggS", p + 4))
				samples = Math.Max(samples, BitConverter.ToInt64(data, p + 6));
			return AudioClip.Create(name, (int)samples, channels, frequency, false);
		}

		static int IndexOf(byte[] data, string magic, int start)
		{
			var m = Encoding.ASCII.GetBytes(magic);
			return data.AsSpan(Math.Min(start, data.Length)).IndexOf(m) is int i && i >= 0 ? i + start : -1;
		}
	}
}
