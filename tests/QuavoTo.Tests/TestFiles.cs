using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

namespace QuavoTo.Tests
{
	/// <summary>Inputs the test classes share: resources served from memory, PNG files, frames run until a condition.</summary>
	static class TestFiles
	{
		/// <summary>Serves resources from memory and counts the loads.</summary>
		public class MemoryProvider : ResourcesProvider
		{
			public readonly Dictionary<string, byte[]> map = new Dictionary<string, byte[]>();
			public int loads;
			public void Add(string name, string text) => map[name] = Encoding.UTF8.GetBytes(text);
			protected override byte[] LoadDataImplementation(string name) { loads++; return map.TryGetValue(name, out var d) ? d : null; }
		}

		/// <summary>A PNG from RGBA values (0xRRGGBBAA), top row first; opaque white without them.</summary>
		public static byte[] Png(int w, int h, Func<int, int, uint> rgba = null)
		{
			var raw = new MemoryStream();
			for (int y = 0; y < h; y++)
			{
				raw.WriteByte(0);
				for (int x = 0; x < w; x++)
					raw.Write(BitConverter.GetBytes(rgba != null ? rgba(x, y) : 0xffffffffu).Reverse().ToArray());
			}
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true))
				raw.WriteTo(zs);
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			void Chunk(string type, byte[] data)
			{
				png.Write(BitConverter.GetBytes(data.Length).Reverse().ToArray());
				png.Write(Encoding.ASCII.GetBytes(type));
				png.Write(data);
				png.Write(new byte[4]);	// the decoder skips the CRC
			}
			Chunk("IHDR", BitConverter.GetBytes(w).Reverse().Concat(BitConverter.GetBytes(h).Reverse()).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
			Chunk("IDAT", z.ToArray());
			Chunk("IEND", new byte[0]);
			return png.ToArray();
		}

		/// <summary>The source tree's src/Resources, where the views are.</summary>
		public static string SourceResources([System.Runtime.CompilerServices.CallerFilePath] string file = "")
		{
			var dir = new DirectoryInfo(Path.GetDirectoryName(file));
			while (!Directory.Exists(Path.Combine(dir.FullName, "src", "Resources")))
				dir = dir.Parent;
			return Path.Combine(dir.FullName, "src", "Resources");
		}

		/// <summary>Runs frames until done() holds (network replies arrive on other threads).</summary>
		public static void RunUntil(Func<bool> done)
		{
			var watch = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
				EngineHost.WaitForTransfers(1000);
				EngineHost.RunFrame(1f / 60f);
				System.Threading.Thread.Sleep(1);
			}
		}
	}
}
