/*
 * Shows one user's money value for a cast. Each value pushed into CastGraphUserDataProperty looks
 * up the cast's master row, then sets the name, loads the cast's box icon and writes the formatted
 * amount.
 */
using JALRERA.UI;
using JALRERA.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.Hostesses {
    public class CastGraphUserRow : ContentChildren<CastGraphUserRow> {
        [SerializeField]
        private Text _txtName = null;

        [SerializeField]
        private RawImage _imgCast = null;

        [SerializeField]
        private Text _txtValue = null;

        /// <summary>
        /// キャストデータ
        /// </summary>
        public ReactiveProperty<CastsRow> CastsRow = null;

        /// <summary>
        /// ユーザーキャストデータ
        /// </summary>
        public ReactiveProperty<CastGraphData.UserData> CastGraphUserDataProperty = new ReactiveProperty<CastGraphData.UserData>();

        void Start() {
            CastGraphUserDataProperty.Subscribe(userCastData => {
                // Name and icon come from Casts by cast_id, not from the user data. Money uses
                // thousands separators plus the マニー suffix, so 1234567 shows as 1,234,567マニー.
                CastsRow castRow = Casts.GetRow(userCastData.cast_id);

                // 名前
                _txtName.text = castRow.Name;

                // 画像
                _imgCast.LoadingTexture("sprites/casts/boxicon", castRow.ID);

                // 値
                _txtValue.text = userCastData.money.ToString("#,0マニー");
            });
        }
    }
}
