/*
 * The dia (paid currency) store table (MasterData.Dias). A row: Count dias for Price, of which FreeCount are given
 * free on top of the paid ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALRERA.Manager;

namespace JALRERA.Hostesses
{
    public static class Dias
    {
        public static List<DiasRow> Rows()
        {
            return new List<DiasRow>(DataManager.MasterData.Dias);
        }

        /// <summary> ストアの商品ID </summary>
        public static string[] Identifiers()
        {
            return DataManager.MasterData.Dias.Select(row => row.Identifier).ToArray();
        }
    }

    [Serializable]
    public class DiasRow
    {
        public string ID;
        /// <summary> ストアの商品ID </summary>
        public string Identifier;
        public int Price;
        public int Count;
        public int FreeCount;
        public string Label;
        public bool Special;
        public string Description;

        /// <summary> 有償分 </summary>
        public int Toll()
        {
            return Count - FreeCount;
        }

        /// <summary> 無償分 </summary>
        public int Free()
        {
            return FreeCount;
        }

        /// <summary> 購入分を加算する </summary>
        public void Add()
        {
            DataManager.SaveData.Dia += Toll();
            DataManager.SaveData.FreeDia += Free();
        }
    }
}
