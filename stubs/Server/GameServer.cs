// Plain stand-in of the game's server: HTTP on 127.0.0.1, msgpack call batches in, replies keyed by call code out,
// answered from server-data.json and a user state kept in memory (and in a state file when one is given, so that a
// later run finds the same user). Purchases never complete: a receipt gets the purchase reply the data holds and grants
// nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using LitJson;
using MsgPack;

namespace QuavoTo.Server
{
	public class GameServer : IDisposable
	{
		readonly HttpListener m_listener = new HttpListener();
		readonly string m_root;
		readonly JsonData m_data;
		readonly object m_lock = new object();

		// The user's state.
		int m_languageId;
		string m_nickname = "";
		int m_ruby, m_ticket, m_point;
		/// <summary>The day of the last login bonus, as yyyy-MM-dd: the bonus comes once a day.</summary>
		string m_bonusDay = "";
		internal readonly Dictionary<string, MessagePackObjectDictionary> m_storySaves = new Dictionary<string, MessagePackObjectDictionary>();
		readonly Dictionary<int, string> m_dramaNicknames = new Dictionary<int, string>();
		/// <summary>Episodes read to their end, as "drama/episode".</summary>
		readonly HashSet<string> m_ended = new HashSet<string>();
		readonly string m_statePath;

		public int Port { get; }
		public string Url => "http://127.0.0.1:" + Port + "/";

		/// <summary>port 0 takes a free one; root is the folder holding server-data.json and files/; the user state is kept in statePath too when given.</summary>
		public GameServer(int port = 0, string root = null, string statePath = null)
		{
			Port = port != 0 ? port : FreePort();
			m_root = root ?? Path.Combine(AppContext.BaseDirectory, "Server");
			m_data = JsonMapper.ToObject(File.ReadAllText(Path.Combine(m_root, "server-data.json")));
			ResetAssets();
			m_statePath = statePath;
			LoadState();
			m_listener.Prefixes.Add(Url);
		}

		static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		public GameServer Start()
		{
			m_listener.Start();
			new Thread(Serve) { IsBackground = true, Name = "GameServer" }.Start();
			return this;
		}

		public void Dispose()
		{
			m_listener.Close();
		}

		void Serve()
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext context;
				try { context = m_listener.GetContext(); }
				catch (Exception) { return; }
				try { Answer(context); }
				catch (Exception e)
				{
					// The client may have gone, or Dispose closed the listener: then there is no one to answer.
					try { Send(context.Response, 400, System.Text.Encoding.UTF8.GetBytes(e.Message)); }
					catch (Exception) { }
				}
			}
		}

		void Answer(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			if (context.Request.HttpMethod == "POST" && path == "/api")
			{
				byte[] body;
				using (var stream = new MemoryStream())
				{
					context.Request.InputStream.CopyTo(stream);
					body = stream.ToArray();
				}
				var reply = new MessagePackObjectDictionary();
				lock (m_lock)
				{
					foreach (MessagePackObject call in Unpacking.UnpackObject(body).AsList())
					{
						var args = call.AsDictionary();
						string id = args["id"].AsString();
						reply[id] = Call(id, args);
					}
					SaveState();
				}
				Send(context.Response, 200, Packing.Pack(new MessagePackObject(reply)));
				return;
			}
			string file = Path.Combine(m_root, "files", Path.GetFileName(path));
			if (path.StartsWith("/files/") && File.Exists(file))
			{
				byte[] bytes = File.ReadAllBytes(file);
				context.Response.AddHeader("x-amz-meta-customhash", Convert.ToHexStringLower(MD5.HashData(bytes)));
				Send(context.Response, 200, bytes);
				return;
			}
			Send(context.Response, 404, new byte[0]);
		}

		static void Send(HttpListenerResponse response, int status, byte[] body)
		{
			response.StatusCode = status;
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			response.Close();
		}

		MessagePackObject Call(string id, MessagePackObjectDictionary args)
		{
			switch (id)
			{
				case "010000": return Map("token", Guid.NewGuid().ToString("N"));
				case "010001":
					var bonus = new MessagePackObjectDictionary();
					string today = DateTime.Now.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
					if (m_bonusDay != today)
					{
						m_bonusDay = today;
						foreach (string asset in m_data["login_bonus"].Keys)
							bonus[asset] = Grant(asset, (int)m_data["login_bonus"][asset]);
					}
					// Recommendations go to a user who has no story yet.
					var recommend = (m_storySaves.Count > 0 || m_ended.Count > 0 ? Enumerable.Empty<JsonData>() : Items("recommend")).Select(r => Map("title", (string)r["title"], "dmd", Drama((int)r["drama_id"])));
					return Map("recommend", List(recommend), "login_bonus", new MessagePackObject(bonus));
				case "010003": return Map("url", (string)m_data["store_url"]);
				case "020001": return Drama(Int(args, "drama_id"));
				case "020003": return List(Items("drama_groups").Select(ToMsgPack));
				case "020002": return List(Items("resources", Find(Int(args, "drama_id"))).Select(ToMsgPack));
				case "020004": return List(Items("dramas").Select(d => Drama((int)d["drama_id"])));
				case "020005":
					string word = args["word"].AsString();
					var found = Items("dramas").Where(d => ((string)d["title"]).Contains(word, StringComparison.OrdinalIgnoreCase)
						|| ((string)d["comment"]).Contains(word, StringComparison.OrdinalIgnoreCase));
					return List(new[] { List(found.Select(d => Map("drama_id", (int)d["drama_id"], "title", (string)d["title"],
						"comment", (string)d["comment"], "new_flg", (int)d["new_flg"], "package_name", (string)d["package_name"]))) });
				case "020007":
					return List(Items("dramas").SelectMany(d => Items("manifests", d).Select(m =>
					{
						var manifest = ToMsgPack(m).AsDictionary();
						manifest["drama_id"] = (int)d["drama_id"];
						return new MessagePackObject(manifest);
					})));
				case "050001":
					return Map("identifier", "user-0001", "language_id", m_languageId, "nickname", m_nickname,
						"ruby", m_ruby, "ticket", m_ticket, "point", m_point);
				case "050004":
					m_storySaves[SaveKey(args)] = args;
					return true;
				case "050005":
					return m_storySaves.Remove(SaveKey(args));
				case "050017":
					m_storySaves.Remove(SaveKey(args));
					m_ended.Add(Int(args, "drama_id") + "/" + Int(args, "episode_id"));
					var reward = new MessagePackObjectDictionary();
					foreach (string asset in m_data["episode_bonus"].Keys)
						reward[asset] = Grant(asset, (int)m_data["episode_bonus"][asset]);
					return new MessagePackObject(reward);
				case "050015":
					m_dramaNicknames[Int(args, "drama_id")] = m_nickname = args["nickname"].AsString();
					return true;
				case "060001": return List(Items("shop_products").Select(ToMsgPack));
				case "060002": return List(Items("exchange_products").Select(ToMsgPack));
				case "060003":
				case "060005":
				case "060006":
					// A store receipt gets the reply the data holds (the dramas it opens); nothing is granted.
					if (!args.ContainsKey("receipt"))
						throw new InvalidOperationException("purchase not completed");
					return ToMsgPack(m_data["purchase_replies"][id]);
				case "070001": return List(Items("languages").Select(ToMsgPack));
				case "070002":
					int language = Int(args, "language_id");
					if (!Items("languages").Any(l => (int)l["id"] == language))
						throw new ArgumentException("unknown language " + language);
					m_languageId = language;
					return true;
				case "070003":
					JsonData texts = m_data["texts"][Int(args, "language_id").ToString()];
					return List(texts.Keys.Select(k => List(new MessagePackObject[] { k, (string)texts[k] })));
				case "080001": return List(Items("local_products").Select(ToMsgPack));
				case "990001": return Grant(args["asset"].AsString(), Int(args, "amount"));
				case "990002":
					m_storySaves.Clear();
					m_ended.Clear();
					m_dramaNicknames.Clear();
					m_nickname = "";
					m_languageId = 0;
					return true;
				case "990003":
					ResetAssets();
					return true;
			}
			throw new ArgumentException("unknown call " + id);
		}

		void SaveState()
		{
			if (m_statePath == null)
				return;
			var saves = new MessagePackObjectDictionary();
			foreach (var save in m_storySaves)
				saves[save.Key] = new MessagePackObject(save.Value);
			var state = Map("language_id", m_languageId, "nickname", m_nickname, "ruby", m_ruby, "ticket", m_ticket, "point", m_point,
				"bonus_day", m_bonusDay, "saves", new MessagePackObject(saves), "ended", List(m_ended.Select(e => (MessagePackObject)e)));
			Directory.CreateDirectory(Path.GetDirectoryName(m_statePath));
			File.WriteAllBytes(m_statePath, Packing.Pack(state));
		}

		void LoadState()
		{
			if (m_statePath == null || !File.Exists(m_statePath))
				return;
			var state = Unpacking.UnpackObject(File.ReadAllBytes(m_statePath)).AsDictionary();
			m_languageId = state["language_id"].AsInt32();
			m_nickname = state["nickname"].AsString();
			m_ruby = state["ruby"].AsInt32();
			m_ticket = state["ticket"].AsInt32();
			m_point = state["point"].AsInt32();
			m_bonusDay = state["bonus_day"].AsString();
			foreach (var save in state["saves"].AsDictionary())
				m_storySaves[save.Key.AsString()] = save.Value.AsDictionary();
			foreach (MessagePackObject ended in state["ended"].AsList())
				m_ended.Add(ended.AsString());
		}

		void ResetAssets()
		{
			m_ruby = (int)m_data["user"]["ruby"];
			m_ticket = (int)m_data["user"]["ticket"];
			m_point = (int)m_data["user"]["point"];
		}

		int Grant(string asset, int amount)
		{
			switch (asset)
			{
				case "ruby": m_ruby += amount; break;
				case "ticket": m_ticket += amount; break;
				case "point": m_point += amount; break;
				default: throw new ArgumentException("unknown asset " + asset);
			}
			return amount;
		}

		/// <summary>The drama's map without the parts other calls answer (manifests, resources).</summary>
		MessagePackObject Drama(int dramaId)
		{
			var drama = ToMsgPack(Find(dramaId)).AsDictionary();
			drama.Remove("manifests");
			drama.Remove("resources");
			return new MessagePackObject(drama);
		}

		JsonData Find(int dramaId)
		{
			return Items("dramas").FirstOrDefault(d => (int)d["drama_id"] == dramaId) ?? throw new ArgumentException("unknown drama " + dramaId);
		}

		IEnumerable<JsonData> Items(string key, JsonData parent = null)
		{
			JsonData list = (parent ?? m_data)[key];
			for (int i = 0; i < list.Count; i++)
				yield return list[i];
		}

		static string SaveKey(MessagePackObjectDictionary args)
		{
			return Int(args, "drama_id") + "/" + Int(args, "episode_id") + "/" + Int(args, "save_slot");
		}

		/// <summary>An int argument, sent as a number or as its text.</summary>
		static int Int(MessagePackObjectDictionary args, string key)
		{
			MessagePackObject value = args[key];
			try { return value.AsInt32(); }
			catch (InvalidOperationException) { return int.Parse(value.AsString()); }
		}

		/// <summary>JSON to msgpack; a "/files/..." text becomes an address on this server.</summary>
		MessagePackObject ToMsgPack(JsonData json)
		{
			if (json == null) return MessagePackObject.Nil;
			if (json.IsArray) return List(Enumerable.Range(0, json.Count).Select(i => ToMsgPack(json[i])));
			if (json.IsObject)
			{
				var map = new MessagePackObjectDictionary();
				foreach (string key in json.Keys)
					map[key] = ToMsgPack(json[key]);
				return new MessagePackObject(map);
			}
			if (json.IsString)
			{
				string text = (string)json;
				return text.StartsWith("/files/") ? Url + text.Substring(1) : text;
			}
			if (json.IsBoolean) return (bool)json;
			if (json.IsDouble) return (double)json;
			if (json.IsLong) return (long)json;
			return (int)json;
		}

		static MessagePackObject List(IEnumerable<MessagePackObject> items)
		{
			return new MessagePackObject(items.ToList());
		}

		static MessagePackObject Map(params MessagePackObject[] keyValues)
		{
			var map = new MessagePackObjectDictionary();
			for (int i = 0; i < keyValues.Length; i += 2)
				map[keyValues[i]] = keyValues[i + 1];
			return new MessagePackObject(map);
		}
	}
}
