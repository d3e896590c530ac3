using System;
using System.IO;
using UnityEngine;

namespace QuavoTo
{
	public class FileIOManager : SingletonMonoBehaviour<FileIOManager>
	{
		public static string TemporaryCachePath { get { return Application.temporaryCachePath; } }

		public bool Exists(string path)
		{
			return File.Exists(path);
		}

		/// <summary>The file's bytes, or null when it can't be read.</summary>
		public byte[] FileReadAllBytes(string path)
		{
			try
			{
				return File.ReadAllBytes(path);
			}
			catch (Exception e)
			{
				Debug.LogWarning("FileReadAllBytes " + path + ": " + e.Message);
				return null;
			}
		}

		/// <summary>Writes the data, creating missing folders; false on failure.</summary>
		public bool Write(string path, byte[] data)
		{
			try
			{
				FileUtil.CreateDirectoryIfNotExist(Path.GetDirectoryName(path));
				File.WriteAllBytes(path, data);
				return true;
			}
			catch (Exception e)
			{
				Debug.LogWarning("Write " + path + ": " + e.Message);
				return false;
			}
		}
	}
}
