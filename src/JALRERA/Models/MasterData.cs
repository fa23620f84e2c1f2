/*
 * The master tables, read from the database node /MasterData through MasterDataIo; each table is a
 * JSON array of rows under its own key. Items is null until the load has completed.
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

        public IMultiIo<MasterData> MasterDataIo { get { return Io; } }

        public MasterData()
        {
            // The tables sit right under the model's own node.
            Io.FirebasePath = string.Empty;
        }

        public override void SetData(MasterData data)
        {
            Items = data.Items;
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
