/*
 * One cast's progress, kept in the save data.
 */
using System;

namespace JALRERA.Hostesses
{
    [Serializable]
    public class CastData
    {
        public string CastID;
        public int ScenarioLevel;
    }
}
