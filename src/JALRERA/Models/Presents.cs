/*
 * The present table (MasterData.Presents): presents for the club, bought in the shop with money
 * (Dia 0) or gems and held in the save (SaveData.HoldPresents), and avatars, which belong to one
 * cast (CastID), are bought for her and then presented to her. Love is what a present adds to the
 * cast's love gauge. PresentItems is one present received (a prize, a reward, or one from the
 * player's present box), as PresentDetail shows it; Receive adds it to the save by its category.
 */
using System;
using System.Collections.Generic;
using JALRERA.Manager;

namespace JALRERA.Hostesses
{
    /// <summary> 報酬・プレゼントの種類 </summary>
    public enum CategoryType
    {
        Dia = 1,
        Items,
        Presents,
        Characters,
        Works,
        Money,
    }

    public static class Presents
    {
        public static PresentsRow GetRow(string id)
        {
            return DataManager.MasterData.Presents.Find(row => row.ID == id);
        }

        public static List<PresentsRow> PresentRows()
        {
            return DataManager.MasterData.Presents.FindAll(row => !row.IsAvatar);
        }

        public static List<PresentsRow> HoldPresentRows()
        {
            return PresentRows().FindAll(row => 0 < row.HoldCount());
        }

        /// <summary> キャストのアバター。excludeDefault でいつものアバターを除く </summary>
        public static List<PresentsRow> AvatarRows(string castId, bool excludeDefault)
        {
            return DataManager.MasterData.Presents.FindAll(row => row.IsAvatar && row.CastID == castId
                && !(excludeDefault && CastAvatars.Rows().Exists(avatar => avatar.PresentID == row.ID && avatar.IsDefault())));
        }

        public static List<PresentsRow> PurchasedAvatarRows(string castId)
        {
            return AvatarRows(castId, true).FindAll(row => row.IsAvatarPurchased(castId));
        }
    }

    [Serializable]
    public class PresentsRow
    {
        public string ID;
        public string Name;
        public string Description;
        public int Money;
        public int Dia;
        public int Love;
        public bool IsAvatar;
        public string CastID;

        /// <summary> マニーで買うプレゼントか </summary>
        public bool IsMoney()
        {
            return Dia <= 0;
        }

        public int HoldCount()
        {
            int count;
            return DataManager.SaveData.HoldPresents.TryGetValue(ID, out count) ? count : 0;
        }

        public bool IsAvatarPurchased(string castId)
        {
            return Casts.GetData(castId).PurchasedAvatars.Contains(ID);
        }

        public bool IsAvatarReleased(string castId)
        {
            return Casts.GetData(castId).ReleasedAvatars.Contains(ID);
        }

        /// <summary>
        /// 購入。アバターは isCredit でキュレジット、そうでなければマニーで払う。足りなければ false
        /// </summary>
        public bool Purchase(CastsRow castsRow, bool isCredit = true)
        {
            var saveData = DataManager.SaveData;
            var payMoney = IsAvatar ? !isCredit : IsMoney();
            if (payMoney)
            {
                if (saveData.Money < Money) return false;
                saveData.Money -= Money;
            }
            else if (!saveData.TryUseDia(Dia))
            {
                return false;
            }

            if (IsAvatar)
            {
                castsRow.Data().PurchasedAvatars.Add(ID);
            }
            else
            {
                saveData.HoldPresents[ID] = HoldCount() + 1;
            }
            return true;
        }

        /// <summary> お店でキャストにあげる: プレゼントは1つ減り、アバターはキャストのものになる </summary>
        public void Give(CastData castData)
        {
            if (IsAvatar) castData.ReleasedAvatars.Add(ID);
            else DataManager.SaveData.HoldPresents[ID] = HoldCount() - 1;
        }
    }

    /// <summary> 受け取ったプレゼント (PresentDetail の一行)。プレゼントボックスの一件でもある </summary>
    [Serializable]
    public class PresentItems
    {
        public int CategoryID;
        public string ItemID;
        public int Value;

        /// <summary> プレゼントボックスから読む (JsonUtility) </summary>
        public PresentItems()
        {
        }

        /// <summary> アイテムを value 個。0 ならアイテム行の Value </summary>
        public PresentItems(ItemsRow itemsRow, int value)
        {
            CategoryID = (int)CategoryType.Items;
            ItemID = itemsRow.ID;
            Value = value == 0 ? itemsRow.Value : value;
        }

        /// <summary> 種類ごとにセーブデータに加える。スタッフは Value 回引いたのと同じ </summary>
        public void Receive()
        {
            var saveData = DataManager.SaveData;
            switch ((CategoryType)CategoryID)
            {
                case CategoryType.Dia:
                    saveData.AddDia(Value);
                    break;
                case CategoryType.Items:
                    Items.GetRow(ItemID).Add(Value);
                    break;
                case CategoryType.Presents:
                    saveData.HoldPresents[ItemID] = Presents.GetRow(ItemID).HoldCount() + Value;
                    break;
                case CategoryType.Characters:
                    for (var i = 0; i < Value; i++) Characters.GetRow(ItemID).Get();
                    break;
                case CategoryType.Works:
                    if (!saveData.ReleasedWorks.Contains(ItemID)) saveData.ReleasedWorks.Add(ItemID);
                    break;
                case CategoryType.Money:
                    saveData.Money += Value;
                    break;
            }
        }
    }
}
