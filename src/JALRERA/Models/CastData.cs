/*
 * One cast's progress, kept in the save data: the scenario level (a row of ScenarioLevels), the
 * sales points and love gathered toward the next level, the chapters whose premium story is
 * released, the avatars bought for and presented to the cast, and the avatar worn per type
 * (AvatarData, type name → CastAvatarsRow.ID, kept in JSON as two parallel lists).
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    [Serializable]
    public class CastData : ISerializationCallbackReceiver
    {
        public string CastID;
        public int ScenarioLevel;
        public int Point;
        public int Love;
        /// <summary> プレミアムストーリーを開放した章 </summary>
        public List<int> ReleasePremium = new List<int>();
        /// <summary> 購入したアバター (PresentsRow.ID) </summary>
        public List<string> PurchasedAvatars = new List<string>();
        /// <summary> プレゼントしたアバター (PresentsRow.ID) </summary>
        public List<string> ReleasedAvatars = new List<string>();

        [NonSerialized]
        public Dictionary<string, string> AvatarData = new Dictionary<string, string>();

        [SerializeField]
        private List<string> _avatarKeys = new List<string>();
        [SerializeField]
        private List<string> _avatarValues = new List<string>();

        /// <summary> 好感度の売上とラブ: 今のレベルで集めた値と、次のレベルに要る値 </summary>
        public class PointData
        {
            public int Current;
            public int Next;

            public float Percentage()
            {
                return Math.Min(1f, (float)Current / Next);
            }

            /// <summary> ゲージに足す分 (次のレベルまでの残りが上限) </summary>
            public int Interval(int addPoint)
            {
                return Math.Max(0, Math.Min(addPoint, Next - Current));
            }
        }

        public class Favorability
        {
            public PointData Money;
            public PointData Love;
        }

        public ScenarioLevelsRow ScenarioLevelsRow()
        {
            return ScenarioLevels.GetRow(ScenarioLevel);
        }

        public Favorability FavorabilityData()
        {
            var row = ScenarioLevelsRow();
            return new Favorability
            {
                Money = new PointData { Current = Point, Next = row.Point },
                Love = new PointData { Current = Love, Next = row.Love },
            };
        }

        public bool IsLevelMax()
        {
            return ScenarioLevels.MaxLevel() <= ScenarioLevel;
        }

        public bool IsScenarioFirstChapter()
        {
            return ScenarioLevelsRow().Chapter == 1;
        }

        public bool CanLevelUP()
        {
            var row = ScenarioLevelsRow();
            return !IsLevelMax() && row.Point <= Point && row.Love <= Love;
        }

        /// <summary> 次のレベルへ。集めた値はそのレベルに要った分だけ減る </summary>
        public void LevelUp()
        {
            var row = ScenarioLevelsRow();
            Point -= row.Point;
            Love -= row.Love;
            ScenarioLevel++;
        }

        public bool IsPremiumReleased(int chapter)
        {
            return ReleasePremium.Contains(chapter);
        }

        public void PremiumRelease(int chapter)
        {
            if (!IsPremiumReleased(chapter)) ReleasePremium.Add(chapter);
        }

        /// <summary> まだ開放していないプレミアムストーリーがあるか </summary>
        public bool CanPremiumPurchase()
        {
            return CastStills.Rows(CastID).Exists(row => row.IsSpecial && !IsPremiumReleased(row.Chapter));
        }

        public string CastName()
        {
            return Casts.GetRow(CastID).Name;
        }

        public void OnBeforeSerialize()
        {
            AvatarData.SerializeToLists(out _avatarKeys, out _avatarValues);
        }

        public void OnAfterDeserialize()
        {
            AvatarData = new Dictionary<string, string>();
            AvatarData.DeserializeFromLists(_avatarKeys, _avatarValues);
        }
    }
}
