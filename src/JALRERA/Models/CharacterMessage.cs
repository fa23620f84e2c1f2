/*
 * The lines the casts say (MasterData.CharacterMessages), by scene and key; a key may have several
 * lines, and one of them is picked at random.
 */
using System;
using System.Linq;
using JALRERA.Manager;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    [Serializable]
    public class CharacterMessage
    {
        public string Scene;
        public string Key;
        public string Message;

        public static CharacterMessage GetRow(string scene, string key)
        {
            return DataManager.MasterData.CharacterMessages.FindAll(row => row.Scene == scene && row.Key == key).RandomGet();
        }
    }
}
