/*
 * The item master table (MasterData.Items). A row's ID is "ID_" and its ItemID number; the count
 * the player holds is kept in the save data (SaveData.HoldItems).
 */
using System;
using JALRERA.Manager;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    public enum ItemID
    {
        GachaTicket = 1,
        TimeSmooth,
        BoysMediator,
        CabaretClubTicket,
        TicketRecovery,
        SlotAutoPlay,
        MovieReward,
        Money,
        Credit,
    }

    public static class Items
    {
        public static ItemsRow GetRow(ItemID itemId)
        {
            var id = ((int)itemId).ID();
            return DataManager.MasterData.Items.Find(row => row.ID == id);
        }
    }

    [Serializable]
    public class ItemsRow
    {
        public string ID;
        public string Name;
        /// <summary> 1回の購入・付与で得る数 </summary>
        public int Value;
        /// <summary> 購入に要るダイヤ </summary>
        public int Dia;
        public string Description;
        public string UseDescription;
        public string BoxDescription;

        /// <summary> 所持数 </summary>
        public int Count()
        {
            int count;
            return DataManager.SaveData.HoldItems.TryGetValue(ID, out count) ? count : 0;
        }
    }
}
