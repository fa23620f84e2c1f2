/*
 * The master tables, read from the database node /MasterData through MasterDataIo; each table is a
 * JSON array of rows under its own key. The tables are null until the load has completed.
 */
using System;
using System.Collections.Generic;
using JALRERA.Utility;
using Network.IO;

namespace JALRERA.Hostesses
{
    [Serializable]
    public class MasterData : DataModelBase<MasterData>
    {
        public List<ItemsRow> Items;
        public List<MoneyItemsRow> MoneyItems;
        public List<PresentsRow> Presents;
        public List<CastsRow> Casts;
        public List<ScenarioLevelsRow> ScenarioLevels;
        public List<CastStillsRow> CastStills;
        public List<CastAvatarsRow> CastAvatars;
        public List<CastQuestionsRow> CastQuestions;
        public List<OrdersRow> Orders;
        public List<CharactersRow> Characters;
        public List<WorksRow> Works;
        public List<DiasRow> Dias;
        public List<CharacterMessage> CharacterMessages;

        public IMultiIo<MasterData> MasterDataIo { get { return Io; } }

        public MasterData()
        {
            // The tables sit right under the model's own node.
            Io.FirebasePath = string.Empty;
        }

        public override void SetData(MasterData data)
        {
            Items = data.Items;
            MoneyItems = data.MoneyItems;
            Presents = data.Presents;
            Casts = data.Casts;
            ScenarioLevels = data.ScenarioLevels;
            CastStills = data.CastStills;
            CastAvatars = data.CastAvatars;
            CastQuestions = data.CastQuestions;
            Orders = data.Orders;
            Characters = data.Characters;
            Works = data.Works;
            Dias = data.Dias;
            CharacterMessages = data.CharacterMessages;
            base.SetData(data);
        }

        public override bool IsValidation()
        {
            return Items != null;
        }

        public override void OnBeforeSerialize()
        {
        }

        public override void OnAfterDeserialize()
        {
        }
    }
}
