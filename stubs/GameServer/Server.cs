// Stand-in of the game's API server: an HttpListener on 127.0.0.1 that answers each path
// ApiManager calls, computed from the request and the server's own state (started from the seed),
// and serves the banner images.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
	public static class Server
	{
		/// <summary>
		/// Starts listening in the background; disposing the handle stops the server.
		/// </summary>
		public static IDisposable Start(int port, string stateFile = null)
		{
			var instance = new ServerInstance(port, stateFile);
			instance.Run();
			return instance;
		}
	}

	class ServerInstance : IDisposable
	{
		// What BasicAuthorize sends with every request: the account of JALRERA_API_USER and JALRERA_API_PASSWORD, as the game reads them.
		static readonly string Authorization = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(Setting("JALRERA_API_USER", "api_user") + ":" + Setting("JALRERA_API_PASSWORD", "YOUR_PASSWORD")));
		const int HistoryPageSize = 10;
		const int RankingSize = 100;
		const string CodeLetters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
		// The server's content when it has no state yet (banners, sales events), beside the assembly.
		const string SeedName = "gameserver-seed.json";
		// A banner image: the stand-in draws none, so each is a blank 1x1 PNG.
		static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAQAAAC1HAwCAAAAC0lEQVR42mNkYAAAAAYAAjCB0C8AAAAASUVORK5CYII=");

		static readonly JsonSerializerOptions Json = new JsonSerializerOptions
		{
			IncludeFields = true,
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
		};
		static readonly JsonSerializerOptions StateJson = new JsonSerializerOptions(Json) { WriteIndented = true };

		readonly HttpListener _listener = new HttpListener();
		readonly string _stateFile;
		readonly object _lock = new object();
		State _state = new State();

		public ServerInstance(int port, string stateFile)
		{
			_stateFile = stateFile;
			var seed = Path.Combine(AppContext.BaseDirectory, SeedName);
			if (_stateFile != null && File.Exists(_stateFile))
			{
				_state = JsonSerializer.Deserialize<State>(File.ReadAllText(_stateFile), StateJson) ?? new State();
			}
			else if (File.Exists(seed))
			{
				_state = JsonSerializer.Deserialize<State>(File.ReadAllText(seed), StateJson) ?? new State();
			}
			_listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			_listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
		}

		public void Run()
		{
			_listener.Start();
			new Thread(() =>
			{
				while (true)
				{
					HttpListenerContext context;
					try
					{
						context = _listener.GetContext();
					}
					catch (Exception)
					{
						return;
					}
					ThreadPool.QueueUserWorkItem(_ => Handle(context));
				}
			}) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			_listener.Close();
		}

		//================================================================
		// Requests
		//================================================================

		void Handle(HttpListenerContext context)
		{
			var response = context.Response;
			var status = 200;
			object body = null;
			byte[] image = null;
			try
			{
				var request = context.Request;
				var path = string.Join("/", request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries));
				// The API checks the game's Basic authorization; the asset-bundle files are public.
				if (request.Headers["Authorization"] != Authorization && !path.StartsWith("AssetBundles/", StringComparison.Ordinal))
				{
					status = 401;
					response.AddHeader("WWW-Authenticate", "Basic realm=\"api\"");
					body = Error("unauthorized");
				}
				else if (path.StartsWith("images/", StringComparison.Ordinal))
				{
					image = BlankPng;
				}
				else
				{
					lock (_lock)
					{
						body = Route(path, ReadParams(request), request.Url.GetLeftPart(UriPartial.Authority) + "/");
					}
					if (body == null)
					{
						status = 404;
						body = Error("not found: /" + path);
					}
				}
			}
			catch (Exception ex)
			{
				status = 500;
				body = Error(ex.Message);
			}

			try
			{
				var bytes = image ?? Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body, Json));
				response.StatusCode = status;
				response.ContentType = image != null ? "image/png" : "application/json; charset=utf-8";
				response.ContentLength64 = bytes.Length;
				response.OutputStream.Write(bytes, 0, bytes.Length);
				response.Close();
			}
			catch (Exception)
			{
				// The client went away.
			}
		}

		/// <summary>
		/// The query string (the game escapes free text with WWW.EscapeURL) merged with a posted
		/// url-encoded form (WWWForm).
		/// </summary>
		static Dictionary<string, string> ReadParams(HttpListenerRequest request)
		{
			var param = new Dictionary<string, string>();
			var raw = request.RawUrl ?? "";
			var at = raw.IndexOf('?');
			if (at >= 0)
			{
				ParseInto(param, raw.Substring(at + 1));
			}
			if (request.HasEntityBody)
			{
				using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
				{
					var text = reader.ReadToEnd();
					var type = request.ContentType ?? "";
					if (type == "" || type.Contains("x-www-form-urlencoded"))
					{
						ParseInto(param, text);
					}
				}
			}
			return param;
		}

		static void ParseInto(Dictionary<string, string> param, string text)
		{
			foreach (var pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				var at = pair.IndexOf('=');
				var key = Decode(at < 0 ? pair : pair.Substring(0, at));
				param[key] = at < 0 ? "" : Decode(pair.Substring(at + 1));
			}
		}

		static string Decode(string text)
		{
			return Uri.UnescapeDataString(text.Replace('+', ' '));
		}

		static string Setting(string name, string defaultValue)
		{
			var value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? defaultValue : value;
		}

		static string Get(Dictionary<string, string> param, string key)
		{
			string value;
			return param.TryGetValue(key, out value) ? value.Trim() : "";
		}

		static int GetInt(Dictionary<string, string> param, string key, int fallback)
		{
			int value;
			return int.TryParse(Get(param, key), out value) ? value : fallback;
		}

		static object Error(string message)
		{
			return new { result = "error", error = message };
		}

		static object Success()
		{
			return new { result = "success" };
		}

		/// <summary>The answer to a path; site is the server's address as the request named it.</summary>
		object Route(string path, Dictionary<string, string> p, string site)
		{
			// Paths sent with ApiParam.Base need the uid.
			var uid = Get(p, "uid");
			var head = path.Split('/')[0];
			if (uid == "" && (head == "apis" || head == "ranking-apis" || head == "LineLogins" || head == "UserDiaHistories"))
			{
				return Error("uid is required");
			}
			switch (path)
			{
				case "apis/challengeCheck": return ChallengeCheck(uid);
				case "apis/userCheck": return UserCheck(uid, p);
				case "apis/loginBonusCheck": return LoginBonusCheck(uid, p);
				case "apis/userEdit": return UserEdit(uid, p);
				case "ranking-apis/upDates": return RankingUpdate(uid, p);
				case "ranking-apis/download": return RankingDownload(uid, p);
				case "apis/createBackupData": return CreateBackup(uid, p);
				case "apis/restorationBackup": return RestoreBackup(uid, p);
				case "LineLogins/backup": return LineBackup(uid, p);
				case "LineLogins/restoration": return LineRestore(uid, p);
				case "banners/getBannersApi": return Banners(p, site);
				case "UserDiaHistories/saveHistory": return SaveHistory(uid, p);
				case "UserDiaHistories/getHistoryList": return HistoryList(uid, p);
				case "Tops/getCastDummyData": return CastGraph("", DateTime.MinValue, DateTime.MaxValue, "", new List<RankTier>(), "");
				case "SalesEvents/getSalesEventApi": return SalesEvent(uid, p);
				case "SalesEvents/getSalesBannerApi": return new { banners = _state.sales_banners.Select(b => BannerJson(b, site)).ToList() };
				case "SalesEvents/getSalesEventStillApi": return EventStills(p, site);
			}
			var parts = path.Split('/');
			if (parts.Length == 3 && parts[0] == "AssetBundles" && parts[2] == "manifest.json")
			{
				// No bundles: every asset comes through Resources.
				return new { bundles = new object[0] };
			}
			return null;
		}

		void Save()
		{
			if (_stateFile == null)
			{
				return;
			}
			var temp = _stateFile + ".tmp";
			File.WriteAllText(temp, JsonSerializer.Serialize(_state, StateJson));
			File.Move(temp, _stateFile, true);
		}

		User FindUser(string uid)
		{
			User user;
			return _state.users.TryGetValue(uid, out user) ? user : null;
		}

		User EnsureUser(string uid)
		{
			var user = FindUser(uid);
			if (user == null)
			{
				user = new User { uid = uid, created = DateTime.Now };
				_state.users[uid] = user;
			}
			return user;
		}

		//================================================================
		// Users
		//================================================================

		/// <summary>
		/// A uid the server already knows is a returning player: "restoration".
		/// </summary>
		object ChallengeCheck(string uid)
		{
			return new { result = FindUser(uid) != null ? "restoration" : "success", uid };
		}

		/// <summary>
		/// Registers a new uid. The answer holds the uid: the game clears its new-user flag when it
		/// finds its uid in the text.
		/// </summary>
		object UserCheck(string uid, Dictionary<string, string> p)
		{
			var isNew = FindUser(uid) == null;
			var user = EnsureUser(uid);
			if (isNew)
			{
				Save();
			}
			return new { result = "success", uid, name = user.name, is_new = isNew, restored_uid = user.restored_from };
		}

		object LoginBonusCheck(string uid, Dictionary<string, string> p)
		{
			var user = EnsureUser(uid);
			var now = DateTime.Now;
			var previous = user.last_login;
			var bonus = previous.Date != now.Date;
			if (bonus)
			{
				user.continuous_days = (previous.Date == now.Date.AddDays(-1)) ? user.continuous_days + 1 : 1;
				user.login_days++;
			}
			user.last_login = now;
			var appVer = Get(p, "app_ver");
			if (appVer != "")
			{
				user.app_ver = appVer;
			}
			Save();
			return new
			{
				result = "success",
				bonus,
				login_days = user.login_days,
				continuous_days = user.continuous_days,
				last_login = previous == default(DateTime) ? "" : previous.ToString("yyyy/MM/dd HH:mm:ss"),
			};
		}

		object UserEdit(string uid, Dictionary<string, string> p)
		{
			var user = EnsureUser(uid);
			if (p.ContainsKey("name"))
			{
				user.name = Get(p, "name");
			}
			if (p.ContainsKey("cast_id"))
			{
				user.cast_id = Get(p, "cast_id");
			}
			Save();
			return new { result = "success", uid, name = user.name, cast_id = user.cast_id };
		}

		//================================================================
		// Ranking
		//================================================================

		class Ranked
		{
			public string key;
			public long money;
			public int rank;
		}

		/// <summary>
		/// Sums money by key, highest first; equal sums share a rank (1, 2, 2, 4).
		/// </summary>
		static List<Ranked> RankBy(IEnumerable<Sale> sales, Func<Sale, string> key)
		{
			var list = sales.GroupBy(key)
				.Select(g => new Ranked { key = g.Key, money = g.Sum(s => s.money) })
				.OrderByDescending(r => r.money).ThenBy(r => r.key, StringComparer.Ordinal)
				.ToList();
			for (var i = 0; i < list.Count; i++)
			{
				list[i].rank = (i > 0 && list[i].money == list[i - 1].money) ? list[i - 1].rank : i + 1;
			}
			return list;
		}

		object RankingUpdate(string uid, Dictionary<string, string> p)
		{
			var castId = Get(p, "cast_id");
			long money;
			if (castId == "")
			{
				return Error("cast_id is required");
			}
			if (!long.TryParse(Get(p, "money"), out money) || money <= 0)
			{
				return Error("money must be a positive number");
			}
			_state.sales.Add(new Sale { uid = uid, cast_id = castId, money = money, date = DateTime.Now });
			Save();
			return Success();
		}

		/// <summary>
		/// Page 1 is the current day, week (from Monday) or month; page n is n-1 periods before.
		/// </summary>
		static bool Period(string type, int page, out DateTime from, out DateTime to)
		{
			var today = DateTime.Now.Date;
			switch (type)
			{
				case "daily":
					from = today.AddDays(-(page - 1));
					to = from.AddDays(1);
					return true;
				case "weekly":
					from = today.AddDays(-(((int)today.DayOfWeek + 6) % 7) - 7 * (page - 1));
					to = from.AddDays(7);
					return true;
				case "monthly":
					from = new DateTime(today.Year, today.Month, 1).AddMonths(-(page - 1));
					to = from.AddMonths(1);
					return true;
			}
			from = to = today;
			return false;
		}

		object RankingDownload(string uid, Dictionary<string, string> p)
		{
			var castId = Get(p, "cast_id");
			var page = Math.Max(1, GetInt(p, "date_type", 1));
			DateTime from, to;
			if (castId == "")
			{
				return Error("cast_id is required");
			}
			if (!Period(Get(p, "type"), page, out from, out to))
			{
				return Error("type must be daily, weekly or monthly");
			}
			var castSales = _state.sales.Where(s => s.cast_id == castId).ToList();
			var ranked = RankBy(castSales.Where(s => s.date >= from && s.date < to), s => s.uid);
			Func<Ranked, object> rankJson = r => new { rank = r.rank, name = FindUser(r.key)?.name ?? "", money = r.money };
			var own = ranked.FirstOrDefault(r => r.key == uid);
			return new
			{
				result = "success",
				prev = castSales.Any(s => s.date < from) ? page + 1 : 0,
				next = page > 1 ? page - 1 : 0,
				ranks = ranked.Take(RankingSize).Select(rankJson).ToList(),
				user_rank = own != null ? rankJson(own) : new { rank = -1, name = FindUser(uid)?.name ?? "", money = 0L },
			};
		}

		//================================================================
		// Backup and restoration
		//================================================================

		static string Hash(string code, string password)
		{
			return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(code + ":" + password)));
		}

		/// <summary>
		/// The game posts the password as Base64 of its UTF-8 text.
		/// </summary>
		static string DecodePassword(string encoded)
		{
			try
			{
				return Encoding.UTF8.GetString(Convert.FromBase64String(encoded));
			}
			catch (FormatException)
			{
				return null;
			}
		}

		object CreateBackup(string uid, Dictionary<string, string> p)
		{
			var password = DecodePassword(Get(p, "password"));
			if (password == null || password.Length < 8 || 32 < password.Length)
			{
				return Error("password must be 8 to 32 characters");
			}
			string code;
			do
			{
				code = new string(Enumerable.Range(0, 10).Select(_ => CodeLetters[RandomNumberGenerator.GetInt32(CodeLetters.Length)]).ToArray());
			}
			while (_state.backups.ContainsKey(code));

			// One code per user: a new backup replaces the old one.
			foreach (var old in _state.backups.Values.Where(b => b.uid == uid).Select(b => b.code).ToList())
			{
				_state.backups.Remove(old);
			}
			EnsureUser(uid);
			_state.backups[code] = new Backup { code = code, uid = uid, password_hash = Hash(code, Get(p, "password")), created = DateTime.Now };
			Save();
			return new { result = "success", BackupCode = code, comment = "backup of " + uid + " saved" };
		}

		/// <summary>
		/// The requesting uid takes over the data of restoredUid; the answer names restoredUid.
		/// </summary>
		object Restore(string uid, string restoredUid)
		{
			var user = EnsureUser(uid);
			var from = FindUser(restoredUid);
			if (uid != restoredUid)
			{
				CopySave(restoredUid, uid);
				user.restored_from = restoredUid;
				if (user.name == "" && from != null)
				{
					user.name = from.name;
				}
			}
			Save();
			return new { result = "success", uid = restoredUid };
		}

		/// <summary>
		/// Gives uid the save of from in the database the game shares: the Firebase stand-in's file
		/// in the data folder (JALRERA_DATA_DIR, or ./data), found at the time of the request.
		/// </summary>
		static void CopySave(string from, string uid)
		{
			var folder = Environment.GetEnvironmentVariable("JALRERA_DATA_DIR") ?? Path.Combine(Environment.CurrentDirectory, "data");
			var file = Path.Combine(folder, "firebase-database.json");
			var root = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) as JsonObject : null;
			var saves = root == null ? null : root["SaveData"] as JsonObject;
			var save = saves == null ? null : saves[from];
			if (save == null)
			{
				return;
			}
			saves[uid] = save.DeepClone();
			var temp = file + ".tmp";
			File.WriteAllText(temp, root.ToJsonString(StateJson));
			File.Move(temp, file, true);
		}

		object RestoreBackup(string uid, Dictionary<string, string> p)
		{
			var code = Get(p, "backup_code").ToUpperInvariant();
			Backup backup;
			if (!_state.backups.TryGetValue(code, out backup) || backup.password_hash != Hash(code, Get(p, "password")))
			{
				return Error("backup code or password is wrong");
			}
			return Restore(uid, backup.uid);
		}

		object LineBackup(string uid, Dictionary<string, string> p)
		{
			var lineUid = Get(p, "line_uid");
			if (lineUid == "")
			{
				return Error("line_uid is required");
			}
			EnsureUser(uid);
			_state.line_links[lineUid] = uid;
			Save();
			return Success();
		}

		object LineRestore(string uid, Dictionary<string, string> p)
		{
			var lineUid = Get(p, "line_uid");
			string linked;
			if (lineUid == "")
			{
				return Error("line_uid is required");
			}
			if (!_state.line_links.TryGetValue(lineUid, out linked))
			{
				return Error("no backup is linked to this LINE account");
			}
			return Restore(uid, linked);
		}

		//================================================================
		// Gem (credit) history
		//================================================================

		object SaveHistory(string uid, Dictionary<string, string> p)
		{
			List<GemHistory> list;
			if (!_state.gem_histories.TryGetValue(uid, out list))
			{
				list = _state.gem_histories[uid] = new List<GemHistory>();
			}
			list.Add(new GemHistory
			{
				title = Get(p, "title"),
				contents = Get(p, "contents"),
				toll = GetInt(p, "toll", 0),
				free = GetInt(p, "free", 0),
				create_time = DateTime.Now,
			});
			Save();
			return Success();
		}

		object HistoryList(string uid, Dictionary<string, string> p)
		{
			var page = Math.Max(1, GetInt(p, "page", 1));
			List<GemHistory> list;
			if (!_state.gem_histories.TryGetValue(uid, out list))
			{
				list = new List<GemHistory>();
			}
			var newestFirst = Enumerable.Range(0, list.Count).Reverse().Select(i => list[i]);
			return new
			{
				result = "success",
				diaHistories = newestFirst.Skip((page - 1) * HistoryPageSize).Take(HistoryPageSize).Select(h => new
				{
					title = h.title,
					contents = h.contents,
					days = h.create_time.ToString("yyyy/MM/dd"),
					create_time = h.create_time.ToString("HH:mm"),
					toll = h.toll,
					free = h.free,
				}).ToList(),
				pageCount = (list.Count + HistoryPageSize - 1) / HistoryPageSize,
			};
		}

		//================================================================
		// Banners and sales events
		//================================================================

		/// <summary>An image path of this server (images/...) is answered as its full address.</summary>
		static object BannerJson(Banner b, string site)
		{
			var imagePath = b.image_path.StartsWith("images/", StringComparison.Ordinal) ? site + b.image_path : b.image_path;
			return new { id = b.id, image_path = imagePath, url = b.url, link_type = b.link_type, category_id = b.category_id, cast_level = b.cast_level };
		}

		object Banners(Dictionary<string, string> p, string site)
		{
			var castId = Get(p, "cast_id");
			var castLevel = GetInt(p, "cast_level", 0);
			return new
			{
				banners = _state.banners
					.Where(b => (b.cast_id == "" || b.cast_id == castId) && b.cast_level <= castLevel)
					.Select(b => BannerJson(b, site)).ToList(),
			};
		}

		/// <summary>
		/// The sales of each cast between from and to (with the event's own sales), and those of uid (when given).
		/// </summary>
		object CastGraph(string title, DateTime from, DateTime to, string uid, List<RankTier> ranks, string distributionDay, string result = "success", string start = "", string end = "", List<Sale> eventSales = null)
		{
			var sales = _state.sales.Concat(eventSales ?? new List<Sale>()).Where(s => s.date >= from && s.date < to).ToList();
			var casts = RankBy(sales, s => s.cast_id).OrderBy(r => r.key, StringComparer.Ordinal).ToList();
			return new
			{
				result,
				title,
				start_date = start,
				end_date = end,
				castGraphes = casts.Select(r => new { cast_id = r.key, money = r.money, rank = r.rank }).ToList(),
				userCasts = RankBy(sales.Where(s => uid != "" && s.uid == uid), s => s.cast_id)
					.OrderBy(r => r.key, StringComparer.Ordinal)
					.Select(r => new { cast_id = r.key, money = r.money }).ToList(),
				ranks = ranks.Select(t => new { items = t.items.Select(i => new { category_id = i.category_id, value = i.value, name = i.name, item_id = i.item_id }).ToList() }).ToList(),
				max_total = casts.Count > 0 ? casts.Max(r => r.money) : 0,
				distribution_day = distributionDay,
			};
		}

		object SalesEvent(string uid, Dictionary<string, string> p)
		{
			var eventId = GetInt(p, "event_id", 1);
			var found = _state.sales_events.FirstOrDefault(e => e.id == eventId);
			if (found == null)
			{
				// Empty data: the game shows its empty frame.
				return CastGraph("", DateTime.MaxValue, DateTime.MaxValue, "", new List<RankTier>(), "", "error");
			}
			return CastGraph(found.title, found.start_date, found.end_date, uid, found.ranks ?? new List<RankTier>(), found.distribution_day,
				"success", found.start_date.ToString("yyyy/MM/dd HH:mm"), found.end_date.ToString("yyyy/MM/dd HH:mm"), found.sales);
		}

		object EventStills(Dictionary<string, string> p, string site)
		{
			var castId = Get(p, "cast_id");
			return new
			{
				result = "success",
				eventStills = _state.event_stills.Where(s => s.cast_id == "" || s.cast_id == castId).Select(s => new { image_path = site + s.image_path }).ToList(),
			};
		}
	}
}
