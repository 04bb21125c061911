// Stand-in for the game's server (not the game's server). HTTP on 127.0.0.1, the port from "--port N" or from the
// setting GAME_SERVER (e.g. http://127.0.0.1:8090, the same setting that points the WWW stand-in here), 8090 if neither.
//
//   GET  /uni/<id>.unity3d               the model bundle: a zip holding the TextAsset <id>.bytes, which is the inner
//                                        bundle passed through the game's own M.me.decrypt(bytes, id) (the cipher is
//                                        symmetric, so the game's method encrypts too). The inner bundle is built from
//                                        the folder models/placeholder, for any id.
//   GET  /uni/infos2/info_<id>.unity3d   the info bundle, a zip built from the folder infos/placeholder, for any id.
//   POST /v/query2.php, /v/query2_test.php
//                                        "*** ...": the client checks an RSA signature on every reply and nobody has
//                                        the key, so the server cannot sign; the client takes its SERVER_REPLY_ERROR path.
//   GET  .../iaps-api-stats-u.php?...&ver=N
//                                        the statistics ping: answers the newest client version it has been told of.
//   POST .../hiscore-post.php            keeps the posted score (in memory) and answers "OK".
//   GET  .../hiscore-request-u.php?category=&limit=&range=&platform=
//                                        the kept scores of that model, best first, within the range and platform, one a
//                                        line as score_t.parse reads them: name|score|date|device|hints|misses|time|cc.
//   anything else                        404 with a short text.
//
// Folders: a file named ID_<rest> goes into the bundle as <id>_<rest>, other files under their own name. The prefab
// (ID_hd.prefab) lists paths below the model root, one object a line with its box (centre x y z, size x y z); the
// server puts the root <id>_hd in front of every path and makes <id>_hd_edges_bin (the box edges) from the boxes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

static class Server
{
	static string data_dir = AppDomain.CurrentDomain.BaseDirectory;

	static int Main(string[] args)
	{
		int port = 8090;
		string setting = Environment.GetEnvironmentVariable("GAME_SERVER");
		if (!string.IsNullOrEmpty(setting))
			port = new Uri(setting).Port;
		for (int i = 0; i + 1 < args.Length; i++)
			if (args[i] == "--port")
				port = int.Parse(args[i + 1]);

		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		System.Console.WriteLine("stand-in server listening on http://127.0.0.1:" + port + "/");

		// One request at a time: the game's cipher keeps its state in M.me.
		while (true)
		{
			HttpListenerContext c = listener.GetContext();
			try
			{
				answer(c);
			}
			catch (Exception e)
			{
				System.Console.WriteLine("*** " + e);
				try { reply(c, 500, "text/plain", Encoding.UTF8.GetBytes("*** stand-in server: " + e.Message)); } catch (Exception) { }
			}
		}
	}

	static void answer(HttpListenerContext c)
	{
		string method = c.Request.HttpMethod;
		string path = c.Request.Url.AbsolutePath;
		System.Console.WriteLine(method + " " + c.Request.Url.PathAndQuery);
		Match m;

		if (method == "GET" && (m = Regex.Match(path, "^/uni/infos2/info_([A-Za-z0-9_]+)\\.unity3d$")).Success)
			reply(c, 200, "application/octet-stream", zip(folder("infos", m.Groups[1].Value)));
		else if (method == "GET" && (m = Regex.Match(path, "^/uni/([A-Za-z0-9_]+)\\.unity3d$")).Success)
			reply(c, 200, "application/octet-stream", model_bundle(m.Groups[1].Value));
		else if (method == "POST" && (path == "/v/query2.php" || path == "/v/query2_test.php"))
		{
			c.Request.InputStream.CopyTo(Stream.Null);
			reply(c, 200, "text/plain", Encoding.UTF8.GetBytes("*** stand-in server: replies cannot be signed"));
		}
		else if (method == "GET" && path.EndsWith("/iaps-api-stats-u.php"))
		{
			int ver;
			if (int.TryParse(c.Request.QueryString["ver"], out ver) && ver > newest_version) newest_version = ver;
			reply(c, 200, "text/plain", Encoding.UTF8.GetBytes(newest_version.ToString()));
		}
		else if (method == "POST" && path.EndsWith("/hiscore-post.php"))
		{
			var f = System.Web.HttpUtility.ParseQueryString(new StreamReader(c.Request.InputStream).ReadToEnd());
			scores.Add(new string[] { f["cc_altcategory"], f["cc_playername"], f["cc_score"], f["usr_date"], f["usr_device_id"],
				f["usr_glyphs"], f["usr_level"], f["usr_time"] });
			reply(c, 200, "text/plain", Encoding.UTF8.GetBytes("OK"));
		}
		else if (method == "GET" && path.EndsWith("/hiscore-request-u.php"))
			reply(c, 200, "text/plain", Encoding.UTF8.GetBytes(hiscores(c.Request.QueryString)));
		else
			reply(c, 404, "text/plain", Encoding.UTF8.GetBytes("not found: " + path));
	}

	static int newest_version;
	/// <summary>Posted scores: model, name, score, date (seconds since 2001), device id, hints, misses, time.</summary>
	static List<string[]> scores = new List<string[]>();

	static string hiscores(System.Collections.Specialized.NameValueCollection q)
	{
		double today = (DateTime.Today - new DateTime(2001, 1, 1)).TotalSeconds;
		double days = q["range"] == "DAY" ? 1 : q["range"] == "WEEK" ? 7 : q["range"] == "MONTH" ? 31 : double.MaxValue;
		// the device id ends in two digits naming the platform (score_t.parse): 84/17 iphone, 05/33 ipad, 51 android, 95 desktop
		string platform = q["platform"];
		string[] ends = platform == "IPHONE" ? new[] { "84", "17" } : platform == "IPAD" ? new[] { "05", "33" }
			: platform == "ANDROID" ? new[] { "51" } : platform == "ALL" ? null : new[] { "95" };
		int limit;
		if (!int.TryParse(q["limit"], out limit)) limit = 100;
		List<string[]> l = scores.FindAll(e => e[0] == q["category"] && (today - double.Parse(e[3])) / 86400 < days
			&& (ends == null || Array.Exists(ends, x => e[4].EndsWith(x))));
		l.Sort((a, b) => int.Parse(b[2]).CompareTo(int.Parse(a[2])));
		StringBuilder sb = new StringBuilder();
		foreach (string[] e in l.GetRange(0, Math.Min(limit, l.Count)))
			sb.Append(string.Join("|", new[] { e[1], e[2], e[3], e[4], e[5], e[6], e[7], "xx" })).Append('\n');
		return sb.ToString();
	}

	static void reply(HttpListenerContext c, int status, string type, byte[] body)
	{
		c.Response.StatusCode = status;
		c.Response.ContentType = type;
		c.Response.ContentLength64 = body.Length;
		c.Response.OutputStream.Write(body, 0, body.Length);
		c.Response.OutputStream.Close();
	}

	static byte[] model_bundle(string id)
	{
		Dictionary<string, byte[]> inner = folder("models", id);
		string root = id + "_hd";
		string prefab = Encoding.UTF8.GetString(inner[root + ".prefab"]);
		inner[root + ".prefab"] = Encoding.UTF8.GetBytes(rooted(prefab, root));
		inner[root + "_edges_bin.bytes"] = edges(prefab);

		byte[] encrypted = M.me.decrypt(zip(inner), id);
		Dictionary<string, byte[]> outer = new Dictionary<string, byte[]>();
		outer[id + ".bytes"] = encrypted;
		return zip(outer);
	}

	/// <summary>The files of one placeholder folder, ID_ in front of a name becoming the model id.</summary>
	static Dictionary<string, byte[]> folder(string kind, string id)
	{
		Dictionary<string, byte[]> d = new Dictionary<string, byte[]>();
		foreach (string f in Directory.GetFiles(Path.Combine(data_dir, kind, "placeholder")))
		{
			string name = Path.GetFileName(f);
			if (name.StartsWith("ID_", StringComparison.Ordinal))
				name = id + name.Substring(2);
			d[name] = File.ReadAllBytes(f);
		}
		return d;
	}

	static bool is_object_line(string line)
	{
		return line != "" && !line.StartsWith("#", StringComparison.Ordinal);
	}

	static string rooted(string prefab, string root)
	{
		StringBuilder sb = new StringBuilder();
		foreach (string raw in prefab.Split('\n'))
		{
			string line = raw.Trim();
			sb.Append(is_object_line(line) ? root + "|" + line : line).Append('\n');
		}
		return sb.ToString();
	}

	/// <summary>
	/// The wireframe file load_config reads: 0xABCD0001, the count, then per mesh 0xABCD0002, the name's length, the
	/// name (its path below the root) and a zero byte, 0xABCD0003, 8 corners (x y z floats), 0xABCD0004, 24 ushort
	/// indices (the 12 box edges as pairs). The reader moves the corners onto the mesh bounds.
	/// </summary>
	static byte[] edges(string prefab)
	{
		List<string> names = new List<string>();
		List<float[]> sizes = new List<float[]>();
		foreach (string raw in prefab.Split('\n'))
		{
			string line = raw.Trim();
			if (!is_object_line(line))
				continue;
			string[] f = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (f.Length < 7)
				continue;
			names.Add(f[0]);
			sizes.Add(new float[] { float.Parse(f[4], CultureInfo.InvariantCulture), float.Parse(f[5], CultureInfo.InvariantCulture), float.Parse(f[6], CultureInfo.InvariantCulture) });
		}

		MemoryStream s = new MemoryStream();
		BinaryWriter w = new BinaryWriter(s);
		w.Write(0xABCD0001u);
		w.Write((uint)names.Count);
		for (int n = 0; n < names.Count; n++)
		{
			byte[] name = Encoding.ASCII.GetBytes(names[n]);
			w.Write(0xABCD0002u);
			w.Write(name.Length);
			w.Write(name);
			w.Write((byte)0);

			w.Write(0xABCD0003u);
			w.Write(8u);
			for (int i = 0; i < 8; i++)
			{
				w.Write((i & 1) != 0 ? sizes[n][0] : 0f);
				w.Write((i & 2) != 0 ? sizes[n][1] : 0f);
				w.Write((i & 4) != 0 ? sizes[n][2] : 0f);
			}

			w.Write(0xABCD0004u);
			w.Write(24u);
			for (int i = 0; i < 8; i++)
				for (int bit = 1; bit < 8; bit <<= 1)
					if ((i & bit) == 0)
					{
						w.Write((ushort)i);
						w.Write((ushort)(i | bit));
					}
		}
		w.Flush();
		return s.ToArray();
	}

	static byte[] zip(Dictionary<string, byte[]> entries)
	{
		MemoryStream s = new MemoryStream();
		using (ZipArchive z = new ZipArchive(s, ZipArchiveMode.Create, true))
			foreach (KeyValuePair<string, byte[]> e in entries)
				using (Stream o = z.CreateEntry(e.Key).Open())
					o.Write(e.Value, 0, e.Value.Length);
		return s.ToArray();
	}
}
