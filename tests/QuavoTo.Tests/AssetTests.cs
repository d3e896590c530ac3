using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using QuavoTo;
using UnityEngine;
using Xunit;

namespace QuavoTo.Tests
{
	/// <summary>
	/// Each test gets a fresh engine with files served from memory. Dispose clears the static
	/// provider so later tests don't read these files.
	/// </summary>
	public class AssetTests : IDisposable
	{
		class Textures : SharedTextures
		{
			/// <summary>
			/// The cache's LRU order, least recently used first.
			/// </summary>
			public IEnumerable<string> Cached => m_lru;
		}

		readonly TestFiles.MemoryProvider m_files = new TestFiles.MemoryProvider();

		public AssetTests()
		{
			EngineHost.Reset();
			ResourcesProvider.provider = m_files;
		}

		public void Dispose() { ResourcesProvider.provider = null; }

		static byte[] Bytes(Action<BinaryWriter> write)
		{
			var ms = new MemoryStream();
			using (var w = new BinaryWriter(ms)) write(w);
			return ms.ToArray();
		}

		/// <summary>
		/// Writes a 124-byte DDS header. Flags 0x1007 mark caps, height, width and pixel format,
		/// and height comes before width. The 14 zero words are pitch, depth, mip count and the 11
		/// reserved words. The 5 after the masks are the four caps words and the last reserved one.
		/// </summary>
		static byte[] Dds(int w, int h, uint pfFlags, string fourCC, uint bits, uint[] masks, byte[] pixels) => Bytes(b =>
		{
			b.Write(Encoding.ASCII.GetBytes("DDS ")); b.Write(124u); b.Write(0x1007u); b.Write(h); b.Write(w);
			for (int i = 0; i < 14; i++) b.Write(0u);
			b.Write(32u); b.Write(pfFlags); b.Write(Encoding.ASCII.GetBytes(fourCC ?? "\0\0\0\0")); b.Write(bits);
			foreach (var m in masks) b.Write(m);
			for (int i = 0; i < 5; i++) b.Write(0u);
			b.Write(pixels);
		});

		/// <summary>
		/// KTX 1 header. The format argument goes in the glInternalFormat field while glType and
		/// glFormat stay 0. It has one face, one mip level and no key/value data, then the image
		/// size and the pixels.
		/// </summary>
		static byte[] Ktx(uint glFormat, int w, int h, byte[] pixels) => Bytes(b =>
		{
			b.Write(new byte[] { 0xAB, 0x4B, 0x54, 0x58, 0x20, 0x31, 0x31, 0xBB, 0x0D, 0x0A, 0x1A, 0x0A });
			foreach (var v in new uint[] { 0x04030201, 0, 1, 0, glFormat, 0, (uint)w, (uint)h, 0, 0, 1, 1, 0 }) b.Write(v);
			b.Write(pixels.Length); b.Write(pixels);
		});

		/// <summary>
		/// 54 = a 14-byte file header + a 40-byte info header. Width and height are 2 and positive,
		/// so rows run bottom up. Compression 0 is plain RGB.
		/// </summary>
		static byte[] Bmp(int bits, byte[] pixels) => Bytes(b =>
		{
			b.Write((ushort)0x4D42); b.Write(54 + pixels.Length); b.Write(0); b.Write(54);
			b.Write(40); b.Write(2); b.Write(2); b.Write((ushort)1); b.Write((ushort)bits); b.Write(0); b.Write(pixels.Length); b.Write(0); b.Write(0); b.Write(0); b.Write(0);
			b.Write(pixels);
		});

		static Color32 Px(Texture2D t, int x, int y) => t.GetPixel(x, y);

		[Fact]
		public void SharedTexturesDecodeEveryFormat()
		{
			// DDS BGRA8 with alpha, swapped to RGBA
			m_files.map["a.dds"] = Dds(2, 1, 0x41, null, 32, new uint[] { 0xff0000, 0xff00, 0xff, 0xff000000 }, new byte[] { 10, 20, 30, 40, 1, 2, 3, 4 });
			// DDS DXT1: one block, red and blue, pixel 0 takes colour 1
			m_files.map["b.dds"] = Dds(4, 4, 0x4, "DXT1", 0, new uint[4], new byte[] { 0x00, 0xF8, 0x1F, 0x00, 1, 0, 0, 0 });
			// GL_RGBA, 1x1: the four bytes read straight as RGBA.
			m_files.map["c.ktx"] = Ktx(0x1908, 1, 1, new byte[] { 5, 6, 7, 8 });
			// BMP 24 bits 2x2, rows bottom up padded to 8 bytes
			m_files.map["d.bmp"] = Bmp(24, new byte[] { 0, 0, 255, 0, 255, 0, 0, 0, 255, 0, 0, 255, 255, 0, 0, 0 });
			// 32 bits without bit fields, as the desktop editor writes them: the fourth byte is alpha
			m_files.map["g.bmp"] = Bmp(32, new byte[] { 1, 2, 3, 128, 1, 2, 3, 0, 1, 2, 3, 0, 1, 2, 3, 0 });
			// KTX RGB rows are padded to 4 bytes
			m_files.map["h.ktx"] = Ktx(0x1907, 1, 2, new byte[] { 1, 2, 3, 0, 4, 5, 6, 0 });
			// TGA run-length 32 bits, 2x1 of one repeated pixel
			m_files.map["e.tga"] = new byte[] { 0, 0, 10, 0, 0, 0, 0, 0, 0, 0, 0, 0, 2, 0, 1, 0, 32, 8, 0x81, 30, 20, 10, 99 };
			// DDS RGBA4444 with the standard masks, red in the top nibble
			m_files.map["i.dds"] = Dds(1, 1, 0x41, null, 16, new uint[] { 0xf000, 0x0f00, 0x00f0, 0x000f }, new byte[] { 0x34, 0x12 });
			m_files.map["f.png"] = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAYAAAD0In+KAAAADklEQVR4nGP4z8AAQv8BD/kD/YURmXYAAAAASUVORK5CYII=");

			var textures = new SharedTextures();
			var dds = textures.Load("a.dds");
			Assert.Equal(TextureFormat.RGBA32, dds.format);
			// The red mask 0xff0000 takes the third byte, green the second and blue the first, so
			// 10, 20, 30, 40 gives 30, 20, 10, 40.
			Assert.Equal(new Color32(30, 20, 10, 40).ToString(), Px(dds, 0, 0).ToString());
			var dxt = textures.Load("b.dds");
			Assert.Equal(TextureFormat.DXT1, dxt.format);
			// Colour 0 is 0xF800, red in 565, and colour 1 is 0x001F, blue. Only pixel 0 has index
			// 1, so (0,0) is blue and the rest red.
			Assert.Equal("RGBA(0, 0, 255, 255)", Px(dxt, 0, 0).ToString());
			Assert.Equal("RGBA(255, 0, 0, 255)", Px(dxt, 3, 3).ToString());
			Assert.Equal("RGBA(5, 6, 7, 8)", Px(textures.Load("c.ktx"), 0, 0).ToString());
			var bmp = textures.Load("d.bmp");
			// Row y = 0 is the first row in the file, where BGR 0,0,255 is red. The second row's
			// second pixel, BGR 255,255,0, reads as 0,255,255.
			Assert.Equal("RGBA(255, 0, 0, 255)", Px(bmp, 0, 0).ToString());
			Assert.Equal("RGBA(0, 255, 255, 255)", Px(bmp, 1, 1).ToString());
			var tga = textures.Load("e.tga");
			// Packet 0x81 is a run (top bit) of 0x01 + 1 = 2 pixels. BGRA 30,20,10,99 swaps to
			// 10,20,30,99, so pixel 1 repeats pixel 0.
			Assert.Equal("RGBA(10, 20, 30, 99)", Px(tga, 1, 0).ToString());
			Assert.Equal("RGBA(3, 2, 1, 128)", Px(textures.Load("g.bmp"), 0, 0).ToString());
			// Row 1 starts at byte 4, past the pad byte. RGB has no alpha, so alpha reads 255.
			Assert.Equal("RGBA(4, 5, 6, 255)", Px(textures.Load("h.ktx"), 0, 1).ToString());
			// Little-endian 0x1234 gives the nibbles 1, 2, 3, 4. Each is scaled by 17, giving 17,
			// 34, 51, 68.
			Assert.Equal("RGBA(17, 34, 51, 68)", Px(textures.Load("i.dds"), 0, 0).ToString());
			var png = textures.Load("f.png");
			Assert.Equal("RGBA(0, 0, 255, 255)", Px(png, 1, 0).ToString());
			Assert.Equal("f.png", png.name);
			// A missing file gives null.
			Assert.Null(textures.Load("missing.png"));
		}

		[Fact]
		public void UnknownDdsAndKtxFormatsGiveNoTexture()
		{
			// Pixel flags 0 name neither RGB nor a FourCC. 24-bit RGB with masks 1, 2, 4 is
			// refused. 0x1234 is no format the KTX loader takes. 200 zero bytes lack the magic.
			Assert.Null(DDSLoader.Load(Dds(1, 1, 0, null, 0, new uint[4], new byte[4])));
			Assert.Null(DDSLoader.Load(Dds(1, 1, 0x40, null, 24, new uint[] { 1, 2, 4, 0 }, new byte[4])));
			Assert.Null(KTXLoader.Load(Ktx(0x1234, 1, 1, new byte[4])));
			Assert.Null(DDSLoader.Load(new byte[200]));
		}

		[Fact]
		public void DdsOf32BitsWithoutAlphaKeepsItsColours()
		{
			// Flags 0x40 set RGB without the alpha bit and the alpha mask is 0, so the fourth byte
			// is ignored and alpha reads 255.
			var tex = DDSLoader.Load(Dds(2, 1, 0x40, null, 32, new uint[] { 0xff0000, 0xff00, 0xff, 0 }, new byte[] { 10, 20, 30, 0, 40, 50, 60, 0 }));
			Assert.Equal("RGBA(30, 20, 10, 255)", Px(tex, 0, 0).ToString());
			Assert.Equal("RGBA(60, 50, 40, 255)", Px(tex, 1, 0).ToString());
		}

		[Fact]
		public void TextureCacheEvictsLeastUsedAndReusesLiveOnes()
		{
			foreach (var n in new[] { "a", "b", "c" })
				m_files.map[n] = Ktx(0x1908, 4, 4, new byte[64]);
			var textures = new Textures { LimitCount = 2 };
			var a = textures.Load("a");
			textures.Load("b");
			textures.Load("a");
			// a was used after b, so loading c evicts b.
			textures.Load("c");
			Assert.Equal(new[] { "a", "c" }, textures.Cached);
			// Three file reads, since the second load of a came from the cache.
			Assert.Equal(3, m_files.loads);

			// 64 bytes each: the third load finds 128 >= 100 and drops the least used
			textures.LimitCount = 0;
			textures.MemLimitCount = 100;
			// Setting the limit trims at once, before any further load.
			Assert.Equal(new[] { "c" }, textures.Cached);
			Assert.Null(textures.Load("missing"));
			// a is still held here, so it comes back as the same texture without a read. The
			// fourth read is the one tried for missing.
			Assert.Same(a, textures.Load("a"));
			Assert.Equal(4, m_files.loads);
			// 4 x 4 pixels x 4 bytes = 64.
			Assert.Equal(64, SharedTextures.GetMemSize(a));

			// A reload puts the newly loaded texture in the cache
			m_files.map["a"] = Ktx(0x1908, 1, 1, new byte[4]);
			// The reloaded 1x1 texture replaces the cached 4x4 one.
			textures.ReloadResource("a");
			Assert.Equal(1, textures.Load("a").width);
		}

		[Fact]
		public void AnimationCurvesAreSampledByTime()
		{
			// The leading BOM must not stop the parse. Key times are in seconds, while curves are
			// sampled in milliseconds.
			m_files.map["anim.xml"] = Encoding.UTF8.GetBytes("\uFEFF<animation loop=\"true\"><curve name=\"pos\" type=\"vec2\">" +
				"<f t=\"0.2\" x=\"0\" y=\"10\"/><f t=\"0.6\" x=\"4\" y=\"30\"/></curve>" +
				"<curve name=\"alpha\" type=\"float\"><f t=\"0\" v=\"1\"/><f t=\"1\" v=\"0\"/></curve></animation>");
			var anim = new SharedAnimations().Load("anim.xml");
			// The length runs to the last key of any curve: alpha's t=1 gives 1000 ms.
			Assert.Equal(1000, anim.Length);
			var pos = anim.GetCurve<Vector2>("pos");
			// 300 ms is a quarter of the way from 200 to 600: x = 0 + 4 x 0.25 = 1, y = 10 + 20 x
			// 0.25 = 15.
			Assert.Equal(new Vector2(1, 15), pos.Get(300));
			// Before the first key and past the last, the end values hold.
			Assert.Equal(new Vector2(0, 10), pos.Get(100));
			Assert.Equal(new Vector2(4, 30), pos.Get(800));
			var alpha = anim.GetCurve<float>("alpha");
			// The animation loops, so 2250 ms wraps to 250, and 1 - 0.25 = 0.75.
			Assert.Equal(0.75f, alpha.Get(2250), 3);
			// Asking for a curve by a type other than its own gives null.
			Assert.Null(anim.GetCurve<float>("pos"));
			Assert.Null(new SharedAnimations().Load("missing.xml"));
			m_files.Add("still.xml", "<animation><curve name=\"alpha\" type=\"float\"><f t=\"0\" v=\"1\"/></curve></animation>");
			// Without a loop attribute the animation is not looped.
			Assert.False(new SharedAnimations().Load("still.xml").Looped);
		}

		/// <summary>
		/// A LIST chunk comes before fmt, so the reader must skip chunks it doesn't know.
		/// </summary>
		static byte[] Wav(int channels, int rate, int bits, int dataBytes) => Bytes(b =>
		{
			b.Write(Encoding.ASCII.GetBytes("RIFF")); b.Write(36 + 8 + dataBytes); b.Write(Encoding.ASCII.GetBytes("WAVE"));
			b.Write(Encoding.ASCII.GetBytes("LIST")); b.Write(4); b.Write(Encoding.ASCII.GetBytes("INFO"));
			b.Write(Encoding.ASCII.GetBytes("fmt ")); b.Write(16); b.Write((short)1); b.Write((short)channels); b.Write(rate);
			b.Write(rate * channels * bits / 8); b.Write((short)(channels * bits / 8)); b.Write((short)bits);
			b.Write(Encoding.ASCII.GetBytes("data")); b.Write(dataBytes); b.Write(new byte[dataBytes]);
		});

		[Fact]
		public void SoundsGetTheirLengthFromTheData()
		{
			m_files.map["a.wav"] = Wav(2, 8000, 16, 32000);
			m_files.map["bad.wav"] = Encoding.ASCII.GetBytes("RIFF\0\0\0\0WAVE");
			m_files.map["c.mp3"] = new byte[32000];
			var sounds = new SharedSounds();
			var wav = sounds.Load("a.wav");
			Assert.Equal(2, wav.channels);
			// 2 channels x 2 bytes x 8000 Hz = 32000 bytes a second, so 32000 bytes last 1 s.
			Assert.Equal(1f, wav.length, 3);
			// A file with no fmt or data chunk gives no clip.
			Assert.Null(sounds.Load("bad.wav"));
			// 32000 bytes of MP3 come out at 2 s, 16000 bytes a second.
			Assert.Equal(2f, sounds.Load("c.mp3").length, 1);
		}

		static byte[] Pack(string name, byte[] data, Dictionary<string, string> meta, AssetPack.CompressionType comp, uint split = 0, bool crc = true)
		{
			var ms = new MemoryStream();
			Assert.True(AssetPack.Write(new BinaryWriter(ms), name, data, meta, comp, AssetPack.EncryptionType.SIMPLE_XOR, dataSplitSize: split, calculateCRC32: crc));
			return ms.ToArray();
		}

		[Fact]
		public void AssetPackWritesAndReadsBack()
		{
			var data = Encoding.UTF8.GetBytes("0123456789 story data");
			var meta = new Dictionary<string, string> { { "名前", "アリス" }, { "w", "64" } };
			// The 21 data bytes in pieces of 4 give five full pieces and one of 1 byte.
			foreach (var (comp, split) in new[] { (AssetPack.CompressionType.RAW, 0u), (AssetPack.CompressionType.RAW, 4u), (AssetPack.CompressionType.DEFLATE, 0u) })
			{
				var pack = new AssetPack();
				Assert.True(pack.Open(Pack("背景/部屋.png", data, meta, comp, split)));
				var header = pack.ReadHeader();
				Assert.Equal("背景/部屋.png", header.name);
				Assert.Equal("アリス", header.meta["名前"]);
				Assert.Equal(comp, header.dataCompression);
				var read = pack.ReadData();
				Assert.Equal(data, read);
				Assert.True(header.CheckCRC32(read));
				Assert.False(header.CheckCRC32(new byte[] { 1 }));
			}
			// Empty data with a split size is one empty piece
			var empty = new AssetPack();
			Assert.True(empty.Open(Pack("e", new byte[0], null, AssetPack.CompressionType.RAW, 4)));
			Assert.Empty(empty.ReadData());
			// DEFLATE takes a single piece only
			Assert.False(AssetPack.Write(new BinaryWriter(new MemoryStream()), "a", data, null, AssetPack.CompressionType.DEFLATE, dataSplitSize: 4));
			// The standard CRC-32 check value for the ASCII digits 1 to 9.
			Assert.Equal(0xCBF43926u, AssetPack.GetCRC32(Encoding.ASCII.GetBytes("123456789"), 0, 9));
		}

		[Fact]
		public void AssetPackRejectsBadMagicVersionAndHeaderSize()
		{
			var good = Pack("a", new byte[] { 1, 2, 3 }, null, AssetPack.CompressionType.RAW);
			var pack = new AssetPack();

			// Byte 0 is in the magic, byte 4 is the version and bytes 8 to 11 are the header size.
			var bad = (byte[])good.Clone(); bad[0] = (byte)'X';
			Assert.False(pack.Open(bad));
			Assert.Equal("not a gadp pack", pack.error);

			bad = (byte[])good.Clone(); bad[4] = 2;
			Assert.False(pack.Open(bad));
			Assert.Equal("incompatible version", pack.error);

			// An oversized header size gets past Open and fails only on ReadHeader.
			bad = (byte[])good.Clone(); BitConverter.GetBytes(10000).CopyTo(bad, 8);
			Assert.True(pack.Open(bad));
			Assert.Null(pack.ReadHeader());
			Assert.Equal("invalid header size", pack.error);

			// Two bytes are too short to open as a pack.
			Assert.False(pack.Open(new byte[2]));
		}

		[Fact]
		public void ZipProviderServesEntriesAndUnwrapsPacks()
		{
			var ms = new MemoryStream();
			using (var zip = new System.IO.Compression.ZipArchive(ms, System.IO.Compression.ZipArchiveMode.Create, true))
			{
				using (var s = zip.CreateEntry("Images/bg.txt").Open()) s.Write(Encoding.UTF8.GetBytes("plain"));
				using (var s = zip.CreateEntry("画像.gadp").Open()) s.Write(Pack("x", Encoding.UTF8.GetBytes("packed"), null, AssetPack.CompressionType.DEFLATE));
			}
			ms.Position = 0;
			var zipProvider = new ZipResProvider(ms);
			Assert.True(zipProvider.IsValid());
			ResourcesProvider.provider = zipProvider;
			// Entry names match case-insensitively.
			Assert.Equal("plain", ResourcesProvider.LoadText("images/BG.txt"));
			// A .gadp entry is served as the data it packs, already inflated.
			Assert.Equal("packed", ResourcesProvider.LoadText("画像.gadp"));
			Assert.Null(ResourcesProvider.LoadData("none.txt"));
		}

		[Fact]
		public void EditorProviderFallsBackToThePackAndKeepsItsMeta()
		{
			var dir = Path.Combine(Path.GetTempPath(), "quavoto-assets-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				File.WriteAllBytes(Path.Combine(dir, "face.gadp"), Pack("face.png", new byte[] { 7, 8 }, new Dictionary<string, string> { { "scale", "0.5" } }, AssetPack.CompressionType.RAW));
				File.WriteAllText(Path.Combine(dir, "note.txt"), "hello");
				// m_urlPrefix and the meta provider are static, so the finally block clears them
				// for other tests.
				EditorResProvider.m_urlPrefix = dir + "/";
				var editor = new EditorResProvider();
				ResourcesProvider.provider = editor;
				ResourceMeta.SetProvider(editor);

				// No face.png is on disk, so the provider reads face.gadp in its place.
				Assert.Equal(new byte[] { 7, 8 }, ResourcesProvider.LoadData("face.png"));
				Assert.Equal(0.5f, ResourceMeta.GetMeta("face.png").GetFloat("scale"));
				Assert.Equal(3, ResourceMeta.GetMeta("face.png").GetInt("missing", 3));
				Assert.Equal("hello", ResourcesProvider.LoadText("note.txt"));
				// A plain file has no meta.
				Assert.Null(ResourceMeta.GetMeta("note.txt"));
				Assert.Null(ResourcesProvider.LoadData("none.png"));
			}
			finally
			{
				EditorResProvider.m_urlPrefix = null;
				ResourceMeta.SetProvider(null);
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void ManifestLooksUpAssetsByPath()
		{
			const string xml = "<manifest name=\"d\" package=\"pkg\"><episodes><episode id=\"1\"><chapters>" +
				"<chapter id=\"1\"><assets><asset hash=\"h1\" path=\"bg/room.png\"/><asset hash=\"h2\" path=\"se/door.ogg\"/></assets></chapter>" +
				"<chapter id=\"2\"><assets><asset hash=\"h3\" path=\"bg/room.png\"/></assets></chapter>" +
				"</chapters></episode></episodes></manifest>";
			var manifest = (QuavoToManifest)new System.Xml.Serialization.XmlSerializer(typeof(QuavoToManifest)).Deserialize(new StringReader(xml));
			Assert.Equal("pkg", manifest.PackageName);
			// bg/room.png is in both chapters but is counted once, and the later chapter's hash
			// wins.
			Assert.Equal(2, manifest.GetAssets().Count);
			Assert.Equal("h3", manifest.GetHash("bg/room.png"));
			Assert.Equal("h2", manifest.GetAsset("se/door.ogg").Hash);
			// An unknown path gives an empty hash but a null asset.
			Assert.Equal(string.Empty, manifest.GetHash("none"));
			Assert.Null(manifest.GetAsset("none"));
		}

		static byte[] Pmx(bool morph = true) => Bytes(b =>
		{
			// Strings are an int byte count followed by UTF-16LE bytes, as encoding 0 in the
			// globals says.
			void Str(string v) { var d = Encoding.Unicode.GetBytes(v); b.Write(d.Length); b.Write(d); }
			void V(params float[] f) { foreach (var x in f) b.Write(x); }
			// Version 2.0 with 8 globals: encoding 0 (UTF-16), no extra UVs, then every index size
			// 1 byte.
			b.Write(Encoding.ASCII.GetBytes("PMX ")); b.Write(2.0f); b.Write((byte)8);
			b.Write(new byte[] { 0, 0, 1, 1, 1, 1, 1, 1 });
			Str("テスト"); Str(""); Str(""); Str("");
			b.Write(3);
			// Vertex i sits at (i, 2i, 0) with UV (0.5, 0.25) and a BDEF1 weight: bone 0 for the
			// first vertex, bone 1 for the others.
			for (int i = 0; i < 3; i++) { V(i, i * 2, 0, 0, 0, -1, 0.5f, 0.25f); b.Write((byte)0); b.Write((sbyte)(i == 0 ? 0 : 1)); V(1); }
			b.Write(3); b.Write(new byte[] { 0, 1, 2 });
			b.Write(1); Str("tex.png");
			b.Write(1); Str("skin"); Str(""); V(1, 0.5f, 0.5f, 1, 0, 0, 0, 5, 0.2f, 0.2f, 0.2f);
			// Draw flag 1 is double-sided.
			b.Write((byte)1); V(0, 0, 0, 1, 1);
			b.Write((sbyte)0); b.Write((sbyte)-1); b.Write((byte)0); b.Write((byte)1); b.Write((sbyte)0); Str(""); b.Write(3);
			b.Write(3);
			Str("root"); Str(""); V(0, 0, 0); b.Write((sbyte)-1); b.Write(0); b.Write((ushort)1); b.Write((sbyte)-1);
			Str("arm"); Str(""); V(0, 1, 0); b.Write((sbyte)0); b.Write(0); b.Write((ushort)1); b.Write((sbyte)-1);
			// Flags 0x21 are IK plus a tail given as a bone index, here -1.
			Str("armIK"); Str(""); V(1, 1, 0); b.Write((sbyte)0); b.Write(0); b.Write((ushort)0x21); b.Write((sbyte)-1);
			// IK on bone 1 with 4 loops and one link, bone 0, limited to x between -1 and 1.
			b.Write((sbyte)1); b.Write(4); V(0.5f); b.Write(1); b.Write((sbyte)0); b.Write((byte)1); V(-1, 0, 0, 1, 0, 0);
			b.Write(morph ? 1 : 0);
			// One vertex morph that moves vertex 2 by 0.5 in y.
			if (morph) { Str("smile"); Str(""); b.Write((byte)1); b.Write((byte)1); b.Write(1); b.Write((byte)2); V(0, 0.5f, 0); }
			// No display frames, rigid bodies or joints.
			b.Write(0); b.Write(0); b.Write(0);
		});

		[Fact]
		public void PmxModelLoadsAndMorphs()
		{
			m_files.map["model/m.pmx"] = Pmx();
			m_files.map["model/tex.png"] = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAABCAYAAAD0In+KAAAADklEQVR4nGP4z8AAQv8BD/kD/YURmXYAAAAASUVORK5CYII=");
			var model = MMDLoader.LoadPmx("model/m.pmx");
			Assert.Equal("mmd テスト", model.name);
			var mesh = model.GetComponent<MeshFilter>().mesh;
			Assert.Equal(new Vector3(2, 4, 0), mesh.vertices[2]);
			// V is flipped: 1 - 0.25 = 0.75.
			Assert.Equal(new Vector2(0.5f, 0.75f), mesh.uv[0]);
			Assert.Equal(new[] { 0, 1, 2 }, mesh.GetTriangles(0));
			var mat = model.GetComponent<MeshRenderer>().materials[0];
			Assert.Equal("skin", mat.name);
			Assert.Equal("model/tex.png", mat.GetTexture("_MainTex").name);
			// The double-sided flag turns culling off.
			Assert.Equal(0, mat.GetInt("_Cull"));
			// Only the x range is nonzero, so the link limits x alone.
			Assert.Equal(MMDModel.ikLink.LimitMode.X, model.m_iks[0].links[0].limitMode);
			// Bones nest under pivot objects, and arm keeps its model position (0, 1, 0).
			Assert.Equal(new Vector3(0, 1, 0), model.transform.Find("root__pivot/root/arm__pivot/arm").position);

			Assert.True(model.SetMorph("smile", 0.8f));
			Assert.False(model.SetMorph("frown", 1f));
			// The morph weight reaches the material on the next frame.
			EngineHost.RunFrame(1 / 60f);
			Assert.Equal(new Vector4(1, 512, 1, 0), mat.GetVector("_VMorphsCount"));
			Assert.Equal(0.8f, model.m_vmorphBuf[0].x, 3);
			Assert.Equal(2, model.m_bonePos.Length);

			// A prop without vertex morphs still gets a one-row morph texture
			m_files.map["model/prop.pmx"] = Pmx(false);
			var prop = MMDLoader.LoadPmx("model/prop.pmx");
			Assert.Equal(1, prop.GetComponent<MeshRenderer>().materials[0].GetTexture("_VMorphTex").height);
		}

		[Fact]
		public void TruncatedOrForeignPmxGivesNoModel()
		{
			var pmx = Pmx();
			// Cut at 100 bytes, inside the vertex list.
			m_files.map["cut.pmx"] = pmx.AsSpan(0, 100).ToArray();
			Assert.Null(MMDLoader.LoadPmx("cut.pmx"));
			// Bytes 4 to 7 hold the version, and 2.1 is refused.
			var v21 = (byte[])pmx.Clone(); BitConverter.GetBytes(2.1f).CopyTo(v21, 4);
			m_files.map["v21.pmx"] = v21;
			Assert.Null(MMDLoader.LoadPmx("v21.pmx"));
			// Byte 9 is the text encoding, and 1 (UTF-8) is refused.
			var utf8 = (byte[])pmx.Clone(); utf8[9] = 1;
			m_files.map["utf8.pmx"] = utf8;
			Assert.Null(MMDLoader.LoadPmx("utf8.pmx"));
		}

		[Fact]
		public void PlistTablesBecomeImportData()
		{
			// An unknown key does not stop the import.
			var character = OtomeBuilder.ImportCharacterMasterData.LoadFromPlistHash(new System.Collections.Hashtable
			{
				{ "characterId", 3 }, { "nickName", " Blue Rose　" }, { "myself", true }, { "unknown", 1L },
				{ "characterImages", new System.Collections.ArrayList { new System.Collections.Hashtable { { "imagePath", "a.png" }, { "expression", 2 }, { "x", 1.5f }, { "layer", 4 } } } },
				{ "expressions", new System.Collections.Hashtable { { "1", "smile" } } },
				{ "styles", new System.Collections.Hashtable { { "2", "casual" } } },
				{ "positions", new System.Collections.Hashtable { { "7", new System.Collections.Hashtable { { "x-pt", 0.25f }, { "name", "left" } } } } },
			});
			Assert.Equal(3, character.Id);
			Assert.True(character.IsMySelf);
			// The key trims both the ASCII space and the ideographic one, then turns the inner
			// space into an underscore.
			Assert.Equal("Blue_Rose", character.GetCharacterKey());
			Assert.Equal(2, character.ImageList[0].expression_id);
			Assert.Equal(1.5f, character.ImageList[0].x);
			Assert.Equal("smile", character.Expressions[0].Name);
			Assert.Equal("casual", character.Styles[0].Name);
			Assert.Equal(7, character.PositionList[0].position_id);
			Assert.Equal(0.25f, character.PositionList[0].x_pt);

			var episode = OtomeBuilder.ImportEpisodeMasterData.LoadFromPlistHash(new System.Collections.Hashtable { { "name", "Ep1" }, { "episode_id", 5 } });
			Assert.Equal(5, episode.EpisodeId);
			Assert.Empty(episode.ChapterList);

			var scene = OtomeBuilder.ImportSceneMasterData.LoadFromPlistHash(new System.Collections.Hashtable
			{
				{ "background", "room" }, { "duration", 0.5f }, { "speaker", 2 },
				{ "character_list", new System.Collections.ArrayList { new System.Collections.Hashtable { { "id", 3 }, { "pos", 7 }, { "duration", 1f } } } },
			});
			// A scene loaded from a plist is in editor mode.
			Assert.True(scene.EditorMode);
			Assert.Equal("room", scene.Background);
			Assert.Equal(2, scene.SpeakerId);
			Assert.Equal(new OtomeBuilder.ImportCharacterStatus { character_id = 3, position_id = 7, duration = 1f }, scene.CharacterList[0]);
		}

		[Fact]
		public void EditorProviderFetchesHttpAddressesWithThePackFallback()
		{
			// A free port is taken from a listener on port 0, then released for the HTTP listener.
			var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			probe.Start();
			var port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			var pack = Pack("bg.png", new byte[] { 4, 5, 6 }, null, AssetPack.CompressionType.DEFLATE);
			var asked = new List<string>();
			using (var server = new System.Net.HttpListener())
			{
				server.Prefixes.Add("http://127.0.0.1:" + port + "/");
				server.Start();
				System.Threading.Tasks.Task.Run(async () =>
				{
					while (server.IsListening)
					{
						var ctx = await server.GetContextAsync();
						asked.Add(ctx.Request.Url.AbsolutePath);
						ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == "/bg.gadp" ? 200 : 404;
						if (ctx.Response.StatusCode == 200) ctx.Response.OutputStream.Write(pack);
						ctx.Response.Close();
					}
				});
				EditorResProvider.m_urlPrefix = "http://127.0.0.1:" + port + "/";
				try
				{
					Assert.Equal(new byte[] { 4, 5, 6 }, EditorResProvider.LoadAssetFromURL("bg.png"));
					// The plain path is asked first, and its 404 leads to the .gadp beside it.
					Assert.Equal(new[] { "/bg.png", "/bg.gadp" }, asked);
					// When neither the file nor its pack exists, the result is null.
					Assert.Null(EditorResProvider.LoadAssetFromURL("none.png"));
				}
				finally { EditorResProvider.m_urlPrefix = null; }
			}
		}
	}
}
