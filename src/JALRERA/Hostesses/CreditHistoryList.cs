/*
 * Shows the credit history one page at a time. _pagingIndex holds the 1-based page, and each
 * change clears the rows, fetches that page from ApiManager and builds one CreditHistoryListRow
 * per entry. The fetched page count sets the previous and next targets, where 0 means there is no
 * page in that direction. The buttons push those targets back into _pagingIndex with forced
 * notification, so each press refetches.
 */
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.Hostesses {
    public class CreditHistoryList : BaseListContents<CreditHistoryList> {

        [SerializeField]
        private Text _txtCreditValues = null;

        [SerializeField]
        private Text _txtPage = null;

        [SerializeField]
        private Button _btnPrev = null;

        [SerializeField]
        private Button _btnNext = null;

        [SerializeField]
        private GameObject _emptyFrame = null;

        private const string CreditHistoryPageNavi = "{0} / {1}";
        /// <summary>
        /// Shows the paid and free balances from the save data, in that order, with the paid part
        /// wrapped in a rich-text color tag.
        /// </summary>
        private const string CreditHistoryProssessionDia = "<color=#FFFFA0>有償:{0}</color> 無償:{1}";

        /// <summary>
        /// ページャー
        /// </summary>
        private readonly IntReactiveProperty _pagingIndex = new IntReactiveProperty(1);

        /// <summary>
        /// 前ページのプロパティ
        /// </summary>
        private readonly IntReactiveProperty _prevIndexProperty = new IntReactiveProperty(0);

        /// <summary>
        /// 次ページのプロパティ
        /// </summary>
        private readonly IntReactiveProperty _nextIndexProperty = new IntReactiveProperty(0);

        /// <summary>
        /// [MonoBehaviour method] Start
        /// </summary>            
        protected override void Start() {
            base.Start();

            AnalyticsManager.ContentScreen("キュレジット履歴", "CreditHistoryList");

            // Subscribing fires at once for the initial value 1, which loads the first page when
            // the screen starts.
            _pagingIndex.Subscribe(index => {
                // 再描画
                _rectContentsParent.RemoveChildrens();

                ApiManager.GetDiaHistoryAsObservable(index).Subscribe(diaHistoryData => {
                    // もしも表示履歴がなければ
                    _emptyFrame.SetActive(diaHistoryData.diaHistories.Count <= 0);
                    // An empty page shows the empty frame and returns early, so the page label,
                    // balances and buttons keep their earlier state.
                    if (_emptyFrame.activeSelf) {
                        return;
                    }
                    _txtPage.text = string.Format(CreditHistoryPageNavi, index, diaHistoryData.pageCount);
                    _txtCreditValues.text = string.Format(CreditHistoryProssessionDia, JALRERA.Manager.DataManager.SaveData.Dia, JALRERA.Manager.DataManager.SaveData.FreeDia);


                    // With fewer than 2 pages the targets are not touched, so from their initial 0
                    // both buttons stay disabled. With 3 pages, index 1 gives prev 0 and next 2,
                    // and index 3 gives prev 2 and next 0.
                    if (2 <= diaHistoryData.pageCount) {
                        _prevIndexProperty.SetValueAndForceNotify(index - 1);
                        _nextIndexProperty.SetValueAndForceNotify((diaHistoryData.pageCount <= index) ? 0 : index + 1);
                    }
                    // Rows are added in the order the API returns the entries.
                    diaHistoryData.diaHistories.ForEach(historyData => {
                        CreditHistoryListRow.Create(row => {
                            row.DiaHistoryDataProperty.SetValueAndForceNotify(historyData);
                            row.SetParent(_rectContentsParent);
                        });
                    });
                });

            });

            // A target of 0 disables the button, and any other page number enables it.
            _prevIndexProperty.Subscribe(index => {
                _btnPrev.interactable = !(index == 0);
            });
            _nextIndexProperty.Subscribe(index => {
                _btnNext.interactable = !(index == 0);
            });

            // << 戻る
            _btnPrev.OnClickAsObservable().Subscribe(_ => {
                AnalyticsManager.SelectContent("ボタン", "戻る");
                // データ更新あり
                _pagingIndex.SetValueAndForceNotify(_prevIndexProperty.Value);
            });

            // >> 進む
            _btnNext.OnClickAsObservable().Subscribe(_ => {
                AnalyticsManager.SelectContent("ボタン", "進む");
                // データ更新あり
                _pagingIndex.SetValueAndForceNotify(_nextIndexProperty.Value);
            });
        }
    }
}
