/*
 * Where models keep their local files: one JSON file per name in the app's persistent data folder.
 */
using System.IO;
using UnityEngine;

namespace Network.IO
{
    public static class DataPath
    {
        public static string LocalSavePath(string name)
        {
            return Path.Combine(Application.persistentDataPath, name + ".json");
        }
    }
}
