/*
 * The item master table (MasterData.Items). A row's ID is "ID_" and its ItemID number; the count
 * the player holds is kept in the save data (SaveData.HoldItems). Shop rows are sold in the item
 * shop for Dia gems, Value at a time.
 */
using System;
using System.Collections.Generic;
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
            return GetRow(((int)itemId).ID());
        }

        public static ItemsRow GetRow(string id)
        {
            return DataManager.MasterData.Items.Find(row => row.ID == id);
        }

        public static List<ItemsRow> Rows()
        {
            return new List<ItemsRow>(DataManager.MasterData.Items);
        }

        /// <summary> アイテムショップに並ぶアイテム </summary>
        public static List<ItemsRow> ShopRows()
        {
            return DataManager.MasterData.Items.FindAll(row => row.Shop);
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
        /// <summary> アイテムショップで売るか </summary>
        public bool Shop;

        public ItemID GetItemID()
        {
            int id;
            return int.TryParse(ID == null ? null : ID.Replace("ID_", string.Empty), out id) ? (ItemID)id : default(ItemID);
        }

        /// <summary> 所持数 </summary>
        public int Count()
        {
            int count;
            return DataManager.SaveData.HoldItems.TryGetValue(ID, out count) ? count : 0;
        }

        public void Add()
        {
            Add(Value);
        }

        public void Add(int count)
        {
            DataManager.SaveData.HoldItems[ID] = Count() + count;
        }

        /// <summary> count 個使う。足りなければ false </summary>
        public bool Use(int count)
        {
            if (Count() < count) return false;
            DataManager.SaveData.HoldItems[ID] = Count() - count;
            return true;
        }

        /// <summary> Dia で Value 個買う。キュレジットが足りなければ false </summary>
        public bool Purchase()
        {
            if (!DataManager.SaveData.TryUseDia(Dia)) return false;
            Add();
            return true;
        }
    }
}
