/*
 * The work table (MasterData.Works): the jobs staff are sent to. A job with no Release price is
 * open from the start; the others open when bought with money. One staff works a job at a time,
 * two once the job's frame has been extended with Extension gems (SaveData.ReleasedWorks and
 * ExtendedWorks).
 */
using System;
using System.Collections.Generic;
using JALRERA.Manager;
using UnityEngine;

namespace JALRERA.Hostesses
{
    public static class Works
    {
        public static List<WorksRow> Rows()
        {
            return new List<WorksRow>(DataManager.MasterData.Works);
        }

        public static WorksRow GetRow(string id)
        {
            return DataManager.MasterData.Works.Find(row => row.ID == id);
        }
    }

    [Serializable]
    public class WorksRow
    {
        public string ID;
        public string Name;
        public string Type;
        /// <summary> 仕事時間 (分) </summary>
        public int Minute;
        /// <summary> 報酬 </summary>
        public int Money;
        /// <summary> 開放に要るマニー </summary>
        public int Release;
        /// <summary> 枠の拡張に要るキュレジット </summary>
        public int Extension;

        public bool IsReleased()
        {
            return Release <= 0 || DataManager.SaveData.ReleasedWorks.Contains(ID);
        }

        public bool CanExtension()
        {
            return !DataManager.SaveData.ExtendedWorks.Contains(ID);
        }

        public int WorkerCount()
        {
            return DataManager.SaveData.CharacterDatas.FindAll(data => data.WorkID == ID).Count;
        }

        public int MaxWorker()
        {
            return CanExtension() ? 1 : 2;
        }

        public bool CanDispatchWorker()
        {
            return WorkerCount() < MaxWorker();
        }

        /// <summary> 種類の文字色 (どの種類も同じ) </summary>
        public Color TypeColor()
        {
            return Color.white;
        }

        /// <summary> 仕事枠 index の画像名: 働いている / 空き / (拡張前の) 鍵 </summary>
        public string WorkIconName(int index, bool isIntroduction = false)
        {
            if (MaxWorker() <= index) return "Lock";
            return !isIntroduction && index < WorkerCount() ? "Working" : "Empty";
        }

        /// <summary> マニーで開放する。足りなければ false </summary>
        public bool ReleaseWork()
        {
            if (DataManager.SaveData.Money < Release) return false;
            DataManager.SaveData.Money -= Release;
            DataManager.SaveData.ReleasedWorks.Add(ID);
            return true;
        }

        /// <summary> キュレジットで枠を拡張する。足りなければ false </summary>
        public bool ExtensionWork()
        {
            if (!DataManager.SaveData.TryUseDia(Extension)) return false;
            DataManager.SaveData.ExtendedWorks.Add(ID);
            return true;
        }
    }
}
