/*
 * The avatar table (MasterData.CastAvatars): what each cast can wear, by type (the names of
 * CastAvatar.AvatarType). Each avatar is a present (PresentID); a default avatar is worn from the
 * start, the others are bought in the shop for the cast and then presented to her in the club.
 */
using System;
using System.Collections.Generic;
using JALRERA.Manager;

namespace JALRERA.Hostesses
{
    public static class CastAvatars
    {
        public static List<CastAvatarsRow> Rows()
        {
            return new List<CastAvatarsRow>(DataManager.MasterData.CastAvatars);
        }

        /// <summary> そのキャストが着られるアバター (いつもの + プレゼント済み) </summary>
        public static List<CastAvatarsRow> ReleasedRows(string castId, string type)
        {
            return DataManager.MasterData.CastAvatars.FindAll(row =>
                row.CastID == castId && row.Type == type && (row.IsDefault() || row.IsReleased(castId)));
        }
    }

    [Serializable]
    public class CastAvatarsRow
    {
        public string ID;
        public string CastID;
        public string Type;
        public string PresentID;
        public bool Default;

        public bool IsDefault()
        {
            return Default;
        }

        public PresentsRow PresentsRow()
        {
            return Presents.GetRow(PresentID);
        }

        public string TypeToLower()
        {
            return Type.ToLower();
        }

        public bool IsPurchased(string castId)
        {
            return CastID == castId && Casts.GetData(castId).PurchasedAvatars.Contains(PresentID);
        }

        public bool IsReleased(string castId)
        {
            return CastID == castId && Casts.GetData(castId).ReleasedAvatars.Contains(PresentID);
        }

        /// <summary> 着ているか (何も選んでいない型は、いつもの) </summary>
        public bool IsSelectedAvatar(string castId)
        {
            string avatarId;
            if (Casts.GetData(castId).AvatarData.TryGetValue(Type, out avatarId))
            {
                return avatarId == ID;
            }
            return IsDefault();
        }
    }
}
