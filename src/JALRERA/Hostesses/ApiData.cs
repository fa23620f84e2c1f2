/*
 * The answers of the game's API server as ApiManager reads them with JsonUtility: each public
 * field is named as in the server's JSON, and a field the answer leaves out keeps its default.
 */
using System;
using System.Collections.Generic;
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
}
