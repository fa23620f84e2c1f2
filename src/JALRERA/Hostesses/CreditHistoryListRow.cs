/*
 * Renders one credit history entry. Each value set on DiaHistoryDataProperty rewrites the title, a
 * contents block, and the paid and free amounts.
 */
using JALRERA.UI;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.Hostesses {
    /// <summary>
    /// キュレジット履歴の行ビュー
    /// </summary>
    public class CreditHistoryListRow : ContentChildren<CreditHistoryListRow> {
        [SerializeField]
        private Text _txtTitle = null;

        [SerializeField]
        private Text _txtContents = null;

        [SerializeField]
        private Text _txtToll = null;

        [SerializeField]
        private Text _txtFree = null;

        /// <summary>
        /// キュレジット履歴データ
        /// </summary>
        public ReactiveProperty<DiaHistoryData.HistoryData> DiaHistoryDataProperty = new ReactiveProperty<DiaHistoryData.HistoryData>();


        void Start() {
            DiaHistoryDataProperty.Subscribe(diaHistoryData => {
                _txtTitle.text = diaHistoryData.title;
                // The first line joins days and create_time with a space, and contents follows on
                // the next line.
                _txtContents.text = diaHistoryData.days + " " + diaHistoryData.create_time + "\n" + diaHistoryData.contents;
                // Paid (toll) and free amounts use thousands separators, so 12000 shows as 12,000.
                _txtToll.text = diaHistoryData.toll.ToString("#,0");
                _txtFree.text = diaHistoryData.free.ToString("#,0");
            });
        }
    }
}
