/*
 * The player's save: stored as JSON (its serialized fields) at /SaveData/{uid} and in the local
 * file SaveData.json through SaveDataIo. Version marks the data format; a server reset removes it.
 * HoldItems (item ID → count) is kept in JSON as two parallel lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALRERA.Manager;
using JALRERA.Utility;
using Network.IO;
using UnityEngine;

namespace JALRERA.Hostesses
{
    [Serializable]
    public class SaveData : DataModelBase<SaveData>
    {
        private const int CurrentVersion = 1;

        public const int MaxCabaretClubTicket = 3;

        public int Version;
        public string Name;
        public long Money;
        /// <summary> 有償ダイヤ </summary>
        public int Dia;
        /// <summary> 無償ダイヤ </summary>
        public int FreeDia;
        public int CabaretClubTicket;
        public TutorialSubIndex TutorialSubIndex;
        public List<CastData> CastDatas = new List<CastData>();

        /// <summary> 所持アイテム (ItemsRow.ID → 個数) </summary>
        [NonSerialized]
        public Dictionary<string, int> HoldItems = new Dictionary<string, int>();

        [SerializeField]
        private List<string> _holdItemKeys = new List<string>();
        [SerializeField]
        private List<int> _holdItemValues = new List<int>();

        /// <summary> 動画インタースティシャルを出さない日 (yyyyMMdd) </summary>
        [SerializeField]
        private string _movieInterstitialHiddenDay;

        public IMultiIo<SaveData> SaveDataIo { get { return Io; } }

        /// <summary> 初期値に戻す </summary>
        public void Init()
        {
            Version = CurrentVersion;
            Name = string.Empty;
            Money = 0;
            Dia = 0;
            FreeDia = 0;
            CabaretClubTicket = MaxCabaretClubTicket;
            TutorialSubIndex = TutorialSubIndex.None;
            CastDatas = new List<CastData>();
            HoldItems = new Dictionary<string, int>();
            _movieInterstitialHiddenDay = string.Empty;
        }

        /// <summary>
        /// Copies the loaded data; null (nothing stored yet: a new user) gives the defaults.
        /// </summary>
        public override void SetData(SaveData data)
        {
            if (data == null)
            {
                Init();
            }
            else
            {
                Version = data.Version;
                Name = data.Name;
                Money = data.Money;
                Dia = data.Dia;
                FreeDia = data.FreeDia;
                CabaretClubTicket = data.CabaretClubTicket;
                TutorialSubIndex = data.TutorialSubIndex;
                CastDatas = data.CastDatas;
                HoldItems = data.HoldItems;
                _movieInterstitialHiddenDay = data._movieInterstitialHiddenDay;
            }
            base.SetData(data);
        }

        public override bool IsValidation()
        {
            return Version > 0 && 0 <= Money && 0 <= Dia && 0 <= FreeDia
                && 0 <= CabaretClubTicket && CabaretClubTicket <= MaxCabaretClubTicket
                && HoldItems.Values.All(count => 0 <= count);
        }

        /// <summary> 名前登録済みか </summary>
        public bool IsRegister()
        {
            return !string.IsNullOrEmpty(Name);
        }

        /// <summary> どれかのキャストがシナリオレベルに達しているか </summary>
        public bool IsOverCastScenarioLevel(int level)
        {
            return CastDatas.Exists(castData => level <= castData.ScenarioLevel);
        }

        /// <summary> 今日、動画インタースティシャルを出せるか </summary>
        public bool CanMovieInterstital()
        {
            return _movieInterstitialHiddenDay != DateTime.Today.ToString("yyyyMMdd");
        }

        public override void OnBeforeSerialize()
        {
            HoldItems.SerializeToLists(out _holdItemKeys, out _holdItemValues);
        }

        public override void OnAfterDeserialize()
        {
            HoldItems.DeserializeFromLists(_holdItemKeys, _holdItemValues);
        }
    }
}
