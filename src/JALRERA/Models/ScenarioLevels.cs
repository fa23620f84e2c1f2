/*
 * The scenario level table (MasterData.ScenarioLevels), shared by every cast: each level is an
 * episode (EP) of a story chapter, and Point (sales) and Love are what the cast must gather on it
 * to reach the next level.
 */
using System;
using System.Linq;
using JALRERA.Manager;

namespace JALRERA.Hostesses
{
    public static class ScenarioLevels
    {
        public static ScenarioLevelsRow GetRow(int level)
        {
            return DataManager.MasterData.ScenarioLevels.Find(row => row.Level == level);
        }

        public static int MaxLevel()
        {
            return DataManager.MasterData.ScenarioLevels.Max(row => row.Level);
        }
    }

    [Serializable]
    public class ScenarioLevelsRow
    {
        public int Level;
        public int Chapter;
        public int EP;
        public int Point;
        public int Love;
    }
}
