/*
 * A row of the dia (paid currency) store table: Count dias for Price, of which FreeCount are given
 * free on top of the paid ones.
 */
using System;

namespace JALRERA.Hostesses
{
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
    }
}
