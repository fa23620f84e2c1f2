/*
 * The order menu of the club (MasterData.Orders): each order costs Money from the save and adds
 * Point to the cast's sales gauge. An order with no CastID is on every cast's menu.
 */
using System;
using System.Collections.Generic;
using JALRERA.Manager;

namespace JALRERA.Hostesses
{
    public static class Orders
    {
        public static List<OrdersRow> CurrentCastRows()
        {
            var castId = Casts.CurrentRow().ID;
            return DataManager.MasterData.Orders.FindAll(row => string.IsNullOrEmpty(row.CastID) || row.CastID == castId);
        }
    }

    [Serializable]
    public class OrdersRow
    {
        public string ID;
        public string CastID;
        public string Name;
        public int Money;
        public int Point;
        /// <summary> 画像名 </summary>
        public string CategoryID;
    }
}
