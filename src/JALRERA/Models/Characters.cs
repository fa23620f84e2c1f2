/*
 * The staff table (MasterData.Characters): the staff the player sends out to work. A staff member
 * is released once the save holds a CharacterData for it; a new save holds the first one. The
 * level is kept in the save and goes up to the row's MaxLevel.
 */
using System;
using System.Collections.Generic;
using JALRERA.Manager;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    public static class Characters
    {
        public static List<CharactersRow> Rows()
        {
            return new List<CharactersRow>(DataManager.MasterData.Characters);
        }

        public static CharactersRow GetRow(string id)
        {
            return DataManager.MasterData.Characters.Find(row => row.ID == id);
        }

        /// <summary> 仕事が終わって報酬を受け取れるスタッフ </summary>
        public static List<CharacterData> WorkingFinishedDataRows()
        {
            return DataManager.SaveData.CharacterDatas.FindAll(data => data.Workings() != null && data.Workings().IsFinished());
        }

        /// <summary> ガチャの抽選: レベルが上限でないスタッフから1人。いなければ null </summary>
        public static CharactersRow LotteryGet()
        {
            var rows = Rows().FindAll(row => !row.IsLevelMax());
            return rows.Count == 0 ? null : rows.RandomGet();
        }
    }

    [Serializable]
    public class CharactersRow
    {
        public string ID;
        public string Name;
        public int Rare;
        public string Type;
        public int MaxLevel;

        public CharacterData Data()
        {
            return DataManager.SaveData.CharacterDatas.Find(data => data.CharacterID == ID);
        }

        public bool IsReleased()
        {
            return Data() != null;
        }

        public DateTime ReleaseDate()
        {
            return IsReleased() ? Data().ReleaseDate.ToDate() : DateTime.MaxValue;
        }

        public int CurrentLevel()
        {
            return IsReleased() ? Data().Level : 0;
        }

        public bool IsLevelMax()
        {
            return MaxLevel <= CurrentLevel();
        }

        /// <summary> ガチャで引いた: いなければ雇い、いればレベルを上げる </summary>
        public void Get()
        {
            if (IsReleased())
            {
                Data().Level++;
                return;
            }
            DataManager.SaveData.CharacterDatas.Add(new CharacterData { CharacterID = ID, ReleaseDate = DateTime.Now.ToString("s") });
        }

        /// <summary> ガチャ演出のアニメーション名 (レア度ごと) </summary>
        public string GachaRareAnime()
        {
            return "rare" + Rare;
        }

        /// <summary> 種類の背景画像名 </summary>
        public string BGType()
        {
            return Type;
        }

        public Workings Workings()
        {
            return IsReleased() ? Data().Workings() : null;
        }

        public bool IsWorking()
        {
            return Workings() != null;
        }

        /// <summary> 仕事に派遣する </summary>
        public void DispatchWork(string workId)
        {
            Data().Dispatch(workId);
        }
    }

    /// <summary> スタッフの保存データ。WorkID が空なら仕事をしていない </summary>
    [Serializable]
    public class CharacterData
    {
        public string CharacterID;
        public int Level = 1;
        public string ReleaseDate;
        public string WorkID;
        public string StartTime;

        // The same Workings is handed out while the job lasts, so every screen sees a time smooth.
        [NonSerialized]
        private Workings _workings;

        public CharactersRow Row()
        {
            return Characters.GetRow(CharacterID);
        }

        public Workings Workings()
        {
            if (string.IsNullOrEmpty(WorkID)) return _workings = null;
            return _workings ?? (_workings = new Workings { WorkID = WorkID, CharacterID = CharacterID, StartTime = StartTime });
        }

        public void Dispatch(string workId)
        {
            WorkID = workId;
            StartTime = DateTime.Now.ToString("s");
            _workings = null;
        }
    }
}
