using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace QuavoTo
{
	public static class FileUtil
	{
		public static string CombinePath(params string[] paths)
		{
			return Path.Combine(paths);
		}

		/// <summary>A file-name-safe name for a key: the hex MD5 of its UTF-8 bytes.</summary>
		public static string GetHashString(string key)
		{
			return ToHex(GetHash(key));
		}

		/// <summary>The 16 raw bytes of the MD5 of the key's UTF-8 bytes.</summary>
		public static byte[] GetHash(string key)
		{
			using (var md5 = MD5.Create())
				return md5.ComputeHash(Encoding.UTF8.GetBytes(key));
		}

		/// <summary>Lower-case hex MD5 of the data.</summary>
		public static string CalcMd5(byte[] data)
		{
			using (var md5 = MD5.Create())
				return ToHex(md5.ComputeHash(data));
		}

		private static string ToHex(byte[] hash)
		{
			return string.Concat(hash.Select(b => b.ToString("x2")));
		}

		public static void CreateDirectoryIfNotExist(string path)
		{
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);
		}

		/// <summary>Deletes a file or a folder with all it holds.</summary>
		public static void Delete(string path)
		{
			if (Directory.Exists(path))
				Directory.Delete(path, true);
			else if (File.Exists(path))
				File.Delete(path);
		}
	}
}
