/*
 * Runs the credit shop screen. When IAP setup succeeds, Dias.Rows() is pushed into DiaListData,
 * which rebuilds the product rows, and every row shares SelectedDia. Choosing a product starts a
 * purchase through IAPManager. On success, the credits are added, then the history is sent to the
 * API, then save data goes to Firebase, in that order. After that the purchase flags are set and a
 * confirmation dialog opens. Buying a special product also sets the premium flag and reloads the
 * list. If store setup fails, an error dialog opens whose button calls Dismiss.
 */
using System;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.UI.uGUI;
using JALRERA.Utility;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.Hostesses {
    public class CreditList : BaseListContents<CreditList> {

        [SerializeField]
        private Button _btnInfo = null;

        [SerializeField]
        private Button _btnCreditHistory = null;

        [SerializeField]
        private TweenAnimeObject _panelCreditInfo = null;

        /// <summary>
        /// 項目データ
        /// </summary>
        public readonly ReactiveProperty<List<DiasRow>> DiaListData = new ReactiveProperty<List<DiasRow>>();

        /// <summary>
        /// 選択されたキュレジット
        /// </summary>
        public readonly ReactiveProperty<DiasRow> SelectedDia = new ReactiveProperty<DiasRow>();

        /// <summary>
        /// [MonoBehaviour method] Start
        /// </summary>            
        protected override void Start() {
            base.Start();

            AnalyticsManager.ContentScreen("キュレジットショップ", "CreditList");

            // Null is skipped, which covers the initial empty value. A forced re-set clears the
            // old rows first, so the list is redrawn instead of appended to.
            DiaListData.Where(a => a != null).Subscribe(diaList => {
                // 再描画
                _rectContentsParent.RemoveChildrens();

                // Special products are listed only while IsPremiumInAppPurchased is false, so they
                // disappear after a premium purchase reloads the list. Every row receives the
                // shared SelectedDia, so a press in any row reaches the purchase handler.
                diaList.ToObservable().Where(row => (!row.Special || !AppSettings.Config.IsPremiumInAppPurchased))
                    .SelectMany(row => CreditListRow.CreateAsObservable(row, SelectedDia))
                    .Subscribe(row => this.SetScrollContents(row));
            });

            // 選択と同時に購入処理
            SelectedDia.Where(a => a != null).Subscribe(diasRow => {

                // 課金項目が選択された事象をアナリティクスに通知
                AnalyticsManager.SelectContent("課金", diasRow.Identifier);

                // 購入処理
                IAPManager.BuyProductIDAsObservable(diasRow.Identifier).Subscribe(product => {
                    // キュレジットを加算する
                    diasRow.Add();

                    // 操作を直列に行う
                    SaveDiaHistoryAsObservable(diasRow).Concat(
                        DataManager.SaveAsObservable(Network.IO.MultiIoOptionTarget.Firebase)
                    ).DoOnCompleted(() => {
                        // 購入済みをマーク
                        AppSettings.Config.IsInAppPurchased = true;

                        // OKダイアログ
                        Dialog.Open(DialogStyle.OK, string.Format("「キュレジット ×{0}」\n追加しました！", diasRow.Count), null, null);

                        // 購入したキュレジットがスペシャルだったら
                        if (diasRow.Special) {
                            // スペシャルをマークする
                            AppSettings.Config.IsPremiumInAppPurchased = true;
                            // 再描画
                            DiaListData.SetValueAndForceNotify(Dias.Rows());
                        }
                    }).Subscribe();


                }).AddTo(this);
            });

            // IAP初期化
            IAPManager.InitializeAsObservable(Dias.Identifiers(), null, null).Subscribe(state => {
                // States other than these two pass through the switch with no action.
                switch (state) {
                // In this file, this is the first place the list is filled.
                case IAPManager.InitializeState.Successful:
                    // 再描画
                    DiaListData.SetValueAndForceNotify(Dias.Rows());
                    break;

                case IAPManager.InitializeState.Failure:
                    Dialog.OpenAsObservable(DialogStyle.OK, "ストア情報の取得に失敗しました").Subscribe(dialog => {
                        dialog.SetButtonYes(string.Empty, Dismiss);
                    });
                    break;
                }
            }).AddTo(this);

            // Both buttons are optional in the scene. When assigned, they are activated and wired
            // here.
            if (_btnInfo != null) {
                _btnInfo.gameObject.SetActive(true);

                // 情報ボタン
                _btnInfo.OnClickAsObservable().Subscribe(_ => {
                    AnalyticsManager.SelectContent("ボタン", "キュレジットヘルプ");
                    SoundManager.PlaySE("OK");
                    _panelCreditInfo.Show();
                });

                // On the first visit the help panel opens by itself. The flag is set before the
                // invoke, so later visits skip it while the flag is kept. The invoke runs the same
                // handler as a tap, including analytics and sound.
                if (!AppSettings.Config.IsInfoShownInAppPurchase) {
                    AppSettings.Config.IsInfoShownInAppPurchase = true;
                    _btnInfo.onClick.Invoke();
                }
            }

            // キュレジット履歴
            if (_btnCreditHistory != null) {
                _btnCreditHistory.gameObject.SetActive(true);

                _btnCreditHistory.OnClickAsObservable().Subscribe(_ => {
                    AnalyticsManager.SelectContent("ボタン", "キュレジット履歴");
                    SoundManager.PlaySE("OK");
                    CreditHistoryList.ShowContentsAsObservable().Subscribe(list => {
                        // When the history screen closes, the shop's screen view is reported to
                        // analytics again.
                        list.OnCloseComplete += () => AnalyticsManager.ContentScreen("キュレジットショップ", "CreditList");
                    });
                });
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        private static IObservable<Unit> SaveDiaHistoryAsObservable(DiasRow diasRow) {
            // Drops the API result, so the save can be chained with Concat ahead of the Firebase
            // save.
            return ApiManager.SaveDiaHistoryAsObservable(diasRow).AsUnitObservable();
        }
    }
}
