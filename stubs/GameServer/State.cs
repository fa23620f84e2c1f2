// Stand-in of the game's API server: the state it keeps (users, backups, LINE links, ranking
// sales, gem histories, banners, sales events), saved as JSON when a state file is given.
using System;
using System.Collections.Generic;

namespace GameServer
{
	public class User
	{
		public string uid;
		public string name = "";
		public string cast_id = "";
		public string app_ver = "";
		public DateTime created;
		public DateTime last_login;
		public int login_days;
		public int continuous_days;
		// The uid whose data this user took over by a backup code or a LINE link ("" when none).
		public string restored_from = "";
	}

	public class Backup
	{
		public string code;
		public string uid;
		public string password_hash;
		public DateTime created;
	}

	public class Sale
	{
		public string uid;
		public string cast_id;
		public long money;
		public DateTime date;
	}

	public class GemHistory
	{
		public string title = "";
		public string contents = "";
		public int toll;
		public int free;
		public DateTime create_time;
	}

	public class Banner
	{
		public int id;
		public string image_path = "";
		public string url = "";
		public int link_type;
		public int category_id;
		public int cast_level;
		// "" shows the banner for every cast.
		public string cast_id = "";
	}

	public class RankItem
	{
		public int category_id;
		public int value;
		public string name = "";
		// The item's ID in the master table (ID_1 ...), which the game reads as its icon's name.
		public string item_id = "";
	}

	public class RankTier
	{
		public List<RankItem> items = new List<RankItem>();
	}

	public class SalesEvent
	{
		public int id;
		public string title = "";
		public DateTime start_date;
		public DateTime end_date;
		public string distribution_day = "";
		public List<RankTier> ranks = new List<RankTier>();
		// Sales the event counts besides those sent to this server: the other players' share.
		public List<Sale> sales = new List<Sale>();
	}

	public class EventStill
	{
		public string cast_id = "";
		// A path on this server (images/...); the API gives it as a URL.
		public string image_path = "";
	}

	public class State
	{
		public Dictionary<string, User> users = new Dictionary<string, User>();
		public Dictionary<string, Backup> backups = new Dictionary<string, Backup>();
		// LINE user id -> game uid.
		public Dictionary<string, string> line_links = new Dictionary<string, string>();
		public List<Sale> sales = new List<Sale>();
		// uid -> gem (credit) history, oldest first.
		public Dictionary<string, List<GemHistory>> gem_histories = new Dictionary<string, List<GemHistory>>();
		public List<Banner> banners = new List<Banner>();
		public List<Banner> sales_banners = new List<Banner>();
		public List<SalesEvent> sales_events = new List<SalesEvent>();
		public List<EventStill> event_stills = new List<EventStill>();
	}
}
