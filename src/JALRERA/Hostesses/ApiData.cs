/*
 * The answers of the game's API server as ApiManager reads them with JsonUtility: each public
 * field is named as in the server's JSON, and a field the answer leaves out keeps its default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALRERA.Manager;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    /// <summary> ログインボーナス判定 (apis/loginBonusCheck) </summary>
    [Serializable]
    public class LoginData : ApiResponse
    {
        public bool bonus;
        public int login_days;
        public int continuous_days;
        public string last_login;
    }

    /// <summary> 指名客ランキング (ranking-apis/download)。prev/next は前後のページ、0 はページなし </summary>
    [Serializable]
    public class RankingData : ApiResponse
    {
        [Serializable]
        public class UserData
        {
            // -1 when the player has no sales in the period.
            public int rank;
            public string name;
            public long money;
        }

        public int prev;
        public int next;
        public List<UserData> ranks = new List<UserData>();
        public UserData user_rank;

        /// <summary> 前のページ (一つ前の期間) のボタン名 </summary>
        public string PrevTitle(ApiParam.CustomerRankingType type)
        {
            return "<< " + PeriodName(type, "前");
        }

        /// <summary> 次のページ (一つ後の期間) のボタン名 </summary>
        public string NextTitle(ApiParam.CustomerRankingType type)
        {
            return PeriodName(type, "翌") + " >>";
        }

        static string PeriodName(ApiParam.CustomerRankingType type, string prefix)
        {
            switch (type)
            {
                case ApiParam.CustomerRankingType.Daily: return prefix + "日";
                case ApiParam.CustomerRankingType.Weekly: return prefix + "週";
                default: return prefix + "月";
            }
        }

        /// <summary>
        /// The period of a page, as the server counts it: page 1 is today, this week (from
        /// Monday) or this month, page n is n-1 periods before.
        /// </summary>
        public string DateTitle(ApiParam.CustomerRankingType type, int page)
        {
            var today = DateTime.Today;
            switch (type)
            {
                case ApiParam.CustomerRankingType.Daily:
                    return today.AddDays(-(page - 1)).ToString("yyyy/MM/dd");
                case ApiParam.CustomerRankingType.Weekly:
                    var from = today.AddDays(-(((int)today.DayOfWeek + 6) % 7) - 7 * (page - 1));
                    return string.Format("{0:yyyy/MM/dd} ～ {1:MM/dd}", from, from.AddDays(6));
                default:
                    return new DateTime(today.Year, today.Month, 1).AddMonths(-(page - 1)).ToString("yyyy/MM");
            }
        }
    }

    /// <summary> バックアップ作成 (apis/createBackupData) </summary>
    [Serializable]
    public class BackupData : ApiResponse
    {
        public string BackupCode;
        public string comment;
    }

    /// <summary> バナー一覧 (banners/getBannersApi, SalesEvents/getSalesBannerApi) </summary>
    [Serializable]
    public class BannersData
    {
        public List<BannerData> banners = new List<BannerData>();

        public int EnableBannersCount
        {
            get { return banners.Count(banner => !banner.IsEmpty()); }
        }
    }

    [Serializable]
    public class BannerData
    {
        public int id;
        public string image_path;
        public string url;
        public int link_type;
        public int category_id;
        public int cast_level;
    }

    /// <summary> キュレジット履歴 (UserDiaHistories/getHistoryList) </summary>
    [Serializable]
    public class DiaHistoryData : ApiResponse
    {
        [Serializable]
        public class HistoryData
        {
            public string title;
            public string contents;
            public string days;
            public string create_time;
            public int toll;
            public int free;
        }

        public List<HistoryData> diaHistories = new List<HistoryData>();
        public int pageCount;
    }

    /// <summary> 売上イベントのグラフ (SalesEvents/getSalesEventApi, Tops/getCastDummyData) </summary>
    [Serializable]
    public class CastGraphData : ApiResponse
    {
        [Serializable]
        public class GraphData
        {
            public string cast_id;
            public long money;
            public int rank;
        }

        [Serializable]
        public class UserData
        {
            public string cast_id;
            public long money;
        }

        [Serializable]
        public class RankData
        {
            public List<RankItemData> items = new List<RankItemData>();
        }

        [Serializable]
        public class RankItemData
        {
            public int category_id;
            public int value;
            public string name;
            public string item_id;
        }

        public string title;
        public string start_date;
        public string end_date;
        public List<GraphData> castGraphes = new List<GraphData>();
        public List<UserData> userCasts = new List<UserData>();
        public List<RankData> ranks = new List<RankData>();
        public long max_total;
        public string distribution_day;

        /// <summary>
        /// The event's period, for example "2024/05/01 12:00 ～ 2024/05/31 23:59"; empty when the
        /// answer gives no dates.
        /// </summary>
        public string DurationDateTimeString()
        {
            if (string.IsNullOrEmpty(start_date) || string.IsNullOrEmpty(end_date))
            {
                return string.Empty;
            }
            return string.Format("{0:yyyy/MM/dd HH:mm} ～ {1:yyyy/MM/dd HH:mm}", start_date.ToDate(), end_date.ToDate());
        }
    }

    /// <summary> イベントスチル (SalesEvents/getSalesEventStillApi) </summary>
    [Serializable]
    public class EventStillsData : ApiResponse
    {
        public List<EventStillData> eventStills = new List<EventStillData>();
    }

    [Serializable]
    public class EventStillData
    {
        public string image_path;
    }

    /// <summary>
    /// Whether an answer or one of its entries holds nothing; a value not set yet (null) counts as
    /// empty too, so screens can ask before any answer has arrived.
    /// </summary>
    public static class ApiDataExtensions
    {
        public static bool IsEmpty(this BannerData data)
        {
            return data == null || string.IsNullOrEmpty(data.image_path);
        }

        public static bool IsEmpty(this CastGraphData data)
        {
            return data == null || data.castGraphes.Count == 0;
        }

        public static bool IsEmpty(this CastGraphData.UserData data)
        {
            return data == null || string.IsNullOrEmpty(data.cast_id);
        }

        public static bool IsEmpty(this EventStillData data)
        {
            return data == null || string.IsNullOrEmpty(data.image_path);
        }
    }
}
