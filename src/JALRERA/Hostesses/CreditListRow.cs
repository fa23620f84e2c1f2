/*
 * Displays one credit product and forwards a purchase request. CreateAsObservable sets the row's
 * DiasRow and gives it the list's shared SelectedDia. Start makes the purchase button push this
 * row's product into SelectedDia. It also redraws the texts, icon, outline colors and optional
 * ribbon whenever DiasRow is set.
 */
using System;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.UI.uGUI;
using JALRERA.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.Hostesses {
    /// <summary>
    /// キャバクラショップの商品ビュー
    /// </summary>
    public class CreditListRow : ContentChildren<CreditListRow> {
        [SerializeField]
        private Image _imgBackground = null;

        [SerializeField]
        private RawImage _imgIcon = null;

        [SerializeField]
        private Text _txtValue = null;

        [SerializeField]
        private Text _txtTitle = null;

        [SerializeField]
        private Text _txtDescription = null;

        [SerializeField]
        private Text _txtPrice = null;

        /// <summary>
        /// リボン画像
        /// </summary>
        [SerializeField]
        private RawImage _imgRibbon = null;

        /// <summary>
        /// キュレジット購入ボタン
        /// </summary>
        [SerializeField]
        private Button _btnPurchase = null;

        /// <summary>
        /// キュレジッショップのプロダクト
        /// </summary>
        public readonly ReactiveProperty<DiasRow> DiasRow = new ReactiveProperty<DiasRow>();

        /// <summary>
        /// 選択親のプロパティ
        /// </summary>
        private ReactiveProperty<DiasRow> SelectedDia;

        /// <summary>
        /// SelectedDia is assigned after DiasRow is set. It must be in place before the purchase
        /// button is pressed, because the click handler writes to it.
        /// </summary>
        public static IObservable<CreditListRow> CreateAsObservable(DiasRow diasRow, ReactiveProperty<DiasRow> selectedDia) {
            return CreateAsObservable().Do(row => {
                row.DiasRow.SetValueAndForceNotify(diasRow);
                row.SelectedDia = selectedDia;
            });
        }

        private void Start() {
            targetObject = _btnPurchase.gameObject;

            // Forced notification means picking the same product again still reaches the purchase
            // handler. A plain Value set would skip an equal value.
            _btnPurchase.OnClickAsObservable().Subscribe(_ => {
                SoundManager.PlaySE("OK");
                // リストのリストイベントへの通知
                SelectedDia.SetValueAndForceNotify(DiasRow.Value);
            });

            // A selection arriving through selectedObserver replays the button click, so it takes
            // the same path as a tap, sound included.
            selectedObserver.Subscribe(_ => {
                _btnPurchase.onClick.Invoke();
            });

            DiasRow.Subscribe(diasRow => {
                _txtTitle.text = string.Format("キュレジット ×{0}", diasRow.Count);
                _txtDescription.text = string.Format("{0}", diasRow.Description);
                // Price goes through Numbers() and gets 円 appended. Title and value both show the
                // credit count, so a count of 100 gives キュレジット ×100 and ×100.
                _txtPrice.text = string.Format("{0}円", diasRow.Price.Numbers());
                _txtValue.text = string.Format("×{0}", diasRow.Count);
                // 画像
                _imgIcon.LoadingTexture("sprites/credits/icons", diasRow.ID);
                // スペシャル
                if (diasRow.Special) {
                    // Special products and labeled products both switch the three outlines to
                    // pink.
                    _txtTitle.GetComponent<uGUIRichOutline>().effectColor = Colors.pink;
                    _txtDescription.GetComponent<uGUIRichOutline>().effectColor = Colors.pink;
                    _txtPrice.GetComponent<uGUIRichOutline>().effectColor = Colors.pink;
                }
                // リボンがあれば
                if (!string.IsNullOrEmpty(diasRow.Label)) {
                    // The Label is also the ribbon texture name under sprites/credits/ribbons.
                    _imgRibbon.gameObject.SetActive(true);
                    _imgRibbon.LoadingTexture("sprites/credits/ribbons", diasRow.Label);

                    _txtTitle.GetComponent<uGUIRichOutline>().effectColor = Colors.pink;
                    _txtDescription.GetComponent<uGUIRichOutline>().effectColor = Colors.pink;
                    _txtPrice.GetComponent<uGUIRichOutline>().effectColor = Colors.pink;
                }
            }).AddTo(this);
        }
    }
}
