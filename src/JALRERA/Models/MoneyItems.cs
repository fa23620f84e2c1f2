/*
 * The money drink table (MasterData.MoneyItems): at each level the player buys Money for Value
 * gems, and each purchase moves the level up, to the last one at most (SaveData.MoneyLevel).
 */
using System;
using System.Linq;
using JALRERA.Manager;

namespace JALRERA.Hostesses
{
    public static class MoneyItems
    {
        public static MoneyItemsRow GetRow(int level)
        {
            return DataManager.MasterData.MoneyItems.Find(row => row.Level == level);
        }

        public static MoneyItemsRow GetCurrentRow()
        {
            return GetRow(DataManager.SaveData.MoneyLevel);
        }
    }

    [Serializable]
    public class MoneyItemsRow
    {
        public int Level;
        public int Money;
        /// <summary> 必要なキュレジット </summary>
        public int Value;

        /// <summary> 購入。キュレジットが足りなければ false </summary>
        public bool Purchase()
        {
            var saveData = DataManager.SaveData;
            if (!saveData.TryUseDia(Value))
            {
                return false;
            }
            saveData.Money += Money;
            if (MoneyItems.GetRow(Level + 1) != null)
            {
                saveData.MoneyLevel = Level + 1;
            }
            return true;
        }
    }
}
