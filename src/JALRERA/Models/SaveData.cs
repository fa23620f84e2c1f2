/*
 * The player's save: stored as JSON (its serialized fields) at /SaveData/{uid} and in the local
 * file SaveData.json through SaveDataIo. Version marks the data format; a server reset removes it.
 * HoldItems (item ID → count) and HoldPresents (present ID → count) are kept in JSON as two
 * parallel lists each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALRERA.Manager;
using JALRERA.Utility;
using Network.IO;
using UniRx;
using UnityEngine;

namespace JALRERA.Hostesses
{
    /// <summary>
    /// Holds the whole player save as plain fields. Dictionaries can't go into the JSON, so
    /// OnBeforeSerialize flattens them into key and value lists and OnAfterDeserialize rebuilds
    /// them. SetData copies a loaded instance into this one, or resets it with Init when nothing
    /// was stored.
    /// </summary>
    [Serializable]
    public class SaveData : DataModelBase<SaveData>
    {
        /// <summary>
        /// Init writes this into Version, and IsValidation rejects any Version of 0 or less, so a
        /// save that never went through Init or a load fails validation.
        /// </summary>
        private const int CurrentVersion = 1;

        /// <summary>
        /// Upper bound for CabaretClubTicket: Init and RecoveryTicket set the ticket count to it,
        /// and IsValidation rejects any count above it.
        /// </summary>
        public const int MaxCabaretClubTicket = 3;
        /// <summary> 初級スロットの1日の回転数、動画1回で増える回転数、動画で1日に増やせる上限 </summary>
        public const int SlotDayRotateCount = 100;
        public const int SlotMovieRotateCount = 100;
        /// <summary>
        /// After three movie rewards SlotAddRotateCount is 300 and IsSlotLimitOverToday turns true;
        /// AddSlotRotateCount itself does not look at this cap.
        /// </summary>
        public const int SlotMaxAddRotateCount = 300;
        /// <summary> ガチャ1回のキュレジット </summary>
        public const int GachaCreditPrice = 3;

        public int Version;
        public string Name;
        /// <summary>
        /// A long, while the prices it is compared with elsewhere are int or long stakes;
        /// IsValidation requires it to be 0 or more.
        /// </summary>
        public long Money;
        /// <summary> 有償ダイヤ </summary>
        public int Dia;
        /// <summary> 無償ダイヤ </summary>
        public int FreeDia;
        public int CabaretClubTicket;
        public TutorialSubIndex TutorialSubIndex;
        /// <summary> 指名中のキャスト (空なら最初のキャスト) </summary>
        public string CastID;
        /// <summary>
        /// Each entry's own OnBeforeSerialize and OnAfterDeserialize are called from this class's
        /// hooks.
        /// </summary>
        public List<CastData> CastDatas = new List<CastData>();
        /// <summary> マニードリンクのレベル </summary>
        public int MoneyLevel;
        public List<CharacterData> CharacterDatas = new List<CharacterData>();
        /// <summary> 開放した仕事、枠を拡張した仕事 (WorksRow.ID) </summary>
        public List<string> ReleasedWorks = new List<string>();
        public List<string> ExtendedWorks = new List<string>();
        /// <summary> 最後に動画リワードの景品を受け取った時刻 </summary>
        public string LastSpecialReward;
        /// <summary> 最後にガチャの動画リワード (ガチャチケット) を受け取った時刻 </summary>
        public string LastMovieReward;
        /// <summary> カジノに入ったことがあるか </summary>
        public bool IsSlotEntred;
        /// <summary> 解放したスロットのグレードとレート </summary>
        public List<Slot.Grade> SlotReleasedGrades = new List<Slot.Grade>();
        public List<Slot.Rate> SlotReleasedRates = new List<Slot.Rate>();
        /// <summary> 初級スロットを回した日 (yyyyMMdd)、その日に回した回数と動画で増えた回数 </summary>
        public string SlotRotateDay;
        public int SlotRotateCount;
        public int SlotAddRotateCount;

        /// <summary> 所持アイテム (ItemsRow.ID → 個数) </summary>
        [NonSerialized]
        public Dictionary<string, int> HoldItems = new Dictionary<string, int>();

        /// <summary>
        /// Filled only by OnBeforeSerialize and read only by OnAfterDeserialize; index i of the
        /// keys pairs with index i of the values.
        /// </summary>
        [SerializeField]
        private List<string> _holdItemKeys = new List<string>();
        [SerializeField]
        private List<int> _holdItemValues = new List<int>();

        /// <summary> 所持プレゼント (PresentsRow.ID → 個数) </summary>
        [NonSerialized]
        public Dictionary<string, int> HoldPresents = new Dictionary<string, int>();

        /// <summary>
        /// Same pairing as the item lists, for HoldPresents.
        /// </summary>
        [SerializeField]
        private List<string> _holdPresentKeys = new List<string>();
        [SerializeField]
        private List<int> _holdPresentValues = new List<int>();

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
            CastID = string.Empty;
            CastDatas = new List<CastData>();
            // The money drink level starts at 1, not 0.
            MoneyLevel = 1;
            // The first staff member comes with a new save.
            CharacterDatas = new List<CharacterData>
            {
                new CharacterData { CharacterID = DataManager.MasterData.Characters[0].ID, ReleaseDate = DateTime.Now.ToString("s") },
            };
            ReleasedWorks = new List<string>();
            ExtendedWorks = new List<string>();
            LastSpecialReward = string.Empty;
            LastMovieReward = string.Empty;
            IsSlotEntred = false;
            SlotReleasedGrades = new List<Slot.Grade>();
            SlotReleasedRates = new List<Slot.Rate>();
            // An empty day never equals a real day string, so the first slot count of a new save
            // starts from zero counts.
            SlotRotateDay = string.Empty;
            SlotRotateCount = 0;
            SlotAddRotateCount = 0;
            HoldItems = new Dictionary<string, int>();
            HoldPresents = new Dictionary<string, int>();
            _movieInterstitialHiddenDay = string.Empty;
        }

        /// <summary>
        /// Copies the loaded data; null (nothing stored yet: a new user) gives the defaults.
        /// </summary>
        public override void SetData(SaveData data)
        {
            // A null load is a new user, who gets the defaults from Init.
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
                CastID = data.CastID;
                // The lists and dictionaries are taken over as the same instances, so data and
                // this object share them afterwards.
                CastDatas = data.CastDatas;
                MoneyLevel = data.MoneyLevel;
                CharacterDatas = data.CharacterDatas;
                ReleasedWorks = data.ReleasedWorks;
                ExtendedWorks = data.ExtendedWorks;
                LastSpecialReward = data.LastSpecialReward;
                LastMovieReward = data.LastMovieReward;
                IsSlotEntred = data.IsSlotEntred;
                SlotReleasedGrades = data.SlotReleasedGrades;
                SlotReleasedRates = data.SlotReleasedRates;
                SlotRotateDay = data.SlotRotateDay;
                SlotRotateCount = data.SlotRotateCount;
                SlotAddRotateCount = data.SlotAddRotateCount;
                HoldItems = data.HoldItems;
                HoldPresents = data.HoldPresents;
                _movieInterstitialHiddenDay = data._movieInterstitialHiddenDay;
            }
            // Runs in both branches, so it also runs after Init for a new user.
            base.SetData(data);
        }

        public override bool IsValidation()
        {
            // Checks money, both credit counts and item counts for negatives, and the ticket count
            // for the range 0 to MaxCabaretClubTicket.
            return Version > 0 && 0 <= Money && 0 <= Dia && 0 <= FreeDia
                && 0 <= CabaretClubTicket && CabaretClubTicket <= MaxCabaretClubTicket
                && HoldItems.Values.All(count => 0 <= count);
        }

        /// <summary> 名前登録済みか </summary>
        public bool IsRegister()
        {
            // A null or empty name means the player has not registered yet.
            return !string.IsNullOrEmpty(Name);
        }

        /// <summary> どれかのキャストがシナリオレベルに達しているか </summary>
        public bool IsOverCastScenarioLevel(int level)
        {
            // Inclusive: a cast exactly at level counts.
            return CastDatas.Exists(castData => level <= castData.ScenarioLevel);
        }

        /// <summary> キュレジットを使う: 有償分から先に、足りない分は無償分から </summary>
        public void UseDia(int value)
        {
            // Paid credit goes first. With Dia 2, FreeDia 5 and value 4: toll is 2, Dia becomes 0
            // and FreeDia 3. It does not check the total, so spending through TryUseDia keeps
            // FreeDia from going below zero.
            var toll = Math.Min(Dia, value);
            Dia -= toll;
            FreeDia -= value - toll;
        }

        /// <summary> 足りればキュレジットを使う。足りなければ使わずに false </summary>
        public bool TryUseDia(int value)
        {
            // Nothing is spent when paid plus free credit is short.
            if (Dia + FreeDia < value) return false;
            UseDia(value);
            return true;
        }

        /// <summary> 無償キュレジットを加える </summary>
        public void AddDia(int value)
        {
            // Granted credit only ever goes to the free balance, never to the paid one.
            FreeDia += value;
        }

        /// <summary> キャバクラチケットを全回復 </summary>
        public void RecoveryTicket()
        {
            CabaretClubTicket = MaxCabaretClubTicket;
        }

        /// <summary> ログインボーナスをサーバーに確かめ、今日の分があったかを返す </summary>
        public void ProvideDailyBonus(Action<bool> onReward)
        {
            // Returns at once; onReward runs later, when the server answers, with its bonus flag.
            ApiManager.LoginBonusCheckAsObservable().Subscribe(loginData => onReward(loginData.bonus));
        }

        /// <summary> 動画リワードの景品を受け取れるか (前回から3時間) </summary>
        public bool CanSpecialReward()
        {
            // With a reward taken at 12:00, it is allowed again from 15:00.
            return DateTime.Now - LastSpecialReward.ToDate() >= TimeSpan.FromHours(3);
        }

        /// <summary> 受け取れるなら時刻を記録して onReward を呼ぶ </summary>
        public void ProvideSpecialReward(Action onReward)
        {
            if (!CanSpecialReward()) return;
            // The time is stored before onReward runs, so a second call from inside onReward is
            // already refused.
            LastSpecialReward = DateTime.Now.ToString("s");
            onReward();
        }

        /// <summary> ガチャの動画リワードを受け取れるか (前回から1時間) </summary>
        public bool CanMovieReward()
        {
            return DateTime.Now - LastMovieReward.ToDate() >= TimeSpan.FromHours(1);
        }

        /// <summary> 受け取れるなら時刻を記録して onReward を呼ぶ </summary>
        public void ProvideMovieReward(Action onReward)
        {
            if (!CanMovieReward()) return;
            LastMovieReward = DateTime.Now.ToString("s");
            onReward();
        }

        /// <summary> ガチャを回す: キュレジットかガチャチケットを使う。足りなければ false </summary>
        public bool PlayGacha(bool isCredit)
        {
            // Credit play costs GachaCreditPrice (3) through TryUseDia; otherwise one gacha ticket
            // is spent, and the item's Use result tells whether there was one.
            return isCredit ? TryUseDia(GachaCreditPrice) : Items.GetRow(ItemID.GachaTicket).Use(1);
        }

        /// <summary> その日 (yyyyMMdd) の初級スロットの残り回転数 </summary>
        public int SlotTodayRemainingRotateCount(string day)
        {
            // On the stored day with 200 added and 150 played it gives 100 + 200 - 150 = 150. On
            // any other day it gives the full 100 and leaves the stored counts as they are.
            return SlotRotateDay == day ? SlotDayRotateCount + SlotAddRotateCount - SlotRotateCount : SlotDayRotateCount;
        }

        /// <summary> その日、動画で回転数をもう増やせないか </summary>
        public bool IsSlotLimitOverToday(string day)
        {
            // A day other than the stored one is never over the limit, because its counts would
            // start at zero.
            return SlotRotateDay == day && SlotMaxAddRotateCount <= SlotAddRotateCount;
        }

        /// <summary> 初級スロットを1回転数える </summary>
        public void SlotRotated(string day)
        {
            // The day is checked first, so the first play of a new day counts from zero, not from
            // yesterday's total.
            SlotRotateDayChange(day);
            SlotRotateCount++;
        }

        /// <summary> 動画リワード: その日の初級スロットの回転数を増やす </summary>
        public void AddSlotRotateCount(string day)
        {
            // Adds SlotMovieRotateCount (100) to the day's allowance, after the same day check as
            // SlotRotated.
            SlotRotateDayChange(day);
            SlotAddRotateCount += SlotMovieRotateCount;
        }

        void SlotRotateDayChange(string day)
        {
            // On the same day the counts are kept.
            if (SlotRotateDay == day) return;
            SlotRotateDay = day;
            SlotRotateCount = 0;
            SlotAddRotateCount = 0;
        }

        /// <summary> 今日は動画インタースティシャルを出さない </summary>
        public void DontDisplayToDayMovieInterstital()
        {
            // Stores today's date string, so the ads come back on their own once the day changes.
            _movieInterstitialHiddenDay = DateTimes.TodayShortString;
        }

        /// <summary> 今日、動画インタースティシャルを出せるか </summary>
        public bool CanMovieInterstital()
        {
            return _movieInterstitialHiddenDay != DateTimes.TodayShortString;
        }

        /// <summary>
        /// HoldItems and HoldPresents are NonSerialized, so they are written into their list pairs
        /// here before the JSON is built.
        /// </summary>
        public override void OnBeforeSerialize()
        {
            HoldItems.SerializeToLists(out _holdItemKeys, out _holdItemValues);
            HoldPresents.SerializeToLists(out _holdPresentKeys, out _holdPresentValues);
            CastDatas.ForEach(castData => castData.OnBeforeSerialize());
        }

        public override void OnAfterDeserialize()
        {
            // Rebuilds both dictionaries from the list pairs read from the JSON, then lets each
            // CastData restore its own data.
            HoldItems.DeserializeFromLists(_holdItemKeys, _holdItemValues);
            HoldPresents.DeserializeFromLists(_holdPresentKeys, _holdPresentValues);
            CastDatas.ForEach(castData => castData.OnAfterDeserialize());
        }
    }
}
