/*
 * The still table (MasterData.CastStills): the pictures of a cast's album. A special still comes
 * with the chapter's premium story; the others come once the story has gone past their chapter.
 */
using System;
using System.Collections.Generic;
using JALRERA.Manager;

namespace JALRERA.Hostesses
{
    public static class CastStills
    {
        public static List<CastStillsRow> Rows(string castId)
        {
            return DataManager.MasterData.CastStills.FindAll(row => row.CastID == castId);
        }

        public static List<CastStillsRow> ReleasedRows(string castId)
        {
            return Rows(castId).FindAll(row => row.IsReleased());
        }
    }

    [Serializable]
    public class CastStillsRow
    {
        public string ID;
        public string CastID;
        public int Chapter;
        public string FileName;
        /// <summary> プレミアムストーリーのスチル </summary>
        public bool IsSpecial;

        public bool IsReleased()
        {
            var castData = Casts.GetData(CastID);
            if (IsSpecial)
            {
                return castData.IsPremiumReleased(Chapter);
            }
            return Chapter < castData.ScenarioLevelsRow().Chapter || castData.IsLevelMax();
        }
    }
}
