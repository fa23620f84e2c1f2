/*
 * The cast master table (MasterData.Casts): the hostesses the player can nominate. A cast's
 * progress is its CastData in the save; the nominated cast is SaveData.CastID, and with none
 * nominated yet the first enabled cast is current.
 */
using System;
using System.Collections.Generic;
using JALRERA.Manager;
using UnityEngine;

namespace JALRERA.Hostesses
{
    public static class Casts
    {
        public static List<CastsRow> Rows()
        {
            return new List<CastsRow>(DataManager.MasterData.Casts);
        }

        public static CastsRow GetRow(string castId)
        {
            return DataManager.MasterData.Casts.Find(row => row.ID == castId);
        }

        /// <summary> キャストの進行データ (なければ作って保存データに加える) </summary>
        public static CastData GetData(string castId)
        {
            var castDatas = DataManager.SaveData.CastDatas;
            var data = castDatas.Find(castData => castData.CastID == castId);
            if (data == null)
            {
                data = new CastData { CastID = castId, ScenarioLevel = 1 };
                castDatas.Add(data);
            }
            return data;
        }

        /// <summary> 指名中のキャスト </summary>
        public static CastsRow CurrentRow()
        {
            var row = GetRow(DataManager.SaveData.CastID);
            return row ?? DataManager.MasterData.Casts.Find(cast => cast.Enable);
        }

        public static CastData CurrentData()
        {
            return GetData(CurrentRow().ID);
        }
    }

    [Serializable]
    public class CastsRow
    {
        public string ID;
        public string Name;
        /// <summary> 指名できるか (false は追加予定のキャスト) </summary>
        public bool Enable;
        /// <summary> ストーリーの章数 </summary>
        public int MaxChapter;
        /// <summary> テーマカラー (#RRGGBB) </summary>
        public string Color;

        public CastData Data()
        {
            return Casts.GetData(ID);
        }

        public Color ThemeColor()
        {
            var rgb = Convert.ToInt32(Color.TrimStart('#'), 16);
            return new Color((rgb >> 16 & 0xFF) / 255f, (rgb >> 8 & 0xFF) / 255f, (rgb & 0xFF) / 255f);
        }

        public bool IsSelected()
        {
            return Casts.CurrentRow().ID == ID;
        }

        /// <summary> 指名する </summary>
        public void Select()
        {
            DataManager.SaveData.CastID = ID;
        }
    }
}
