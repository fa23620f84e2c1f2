/*
 * A job of the job introduction: its type, time and pay. A locked job opens for its Release money;
 * an open one widens its frame to two staff for Extension gems. The list row redraws through the
 * shared WorksRow.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Network.IO;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    public class WorkDetail : TweenBaseObject<WorkDetail>
    {
        [SerializeField] Text _txtName;
        [SerializeField] Text _txtTypeValue;
        [SerializeField] Text _txtTimeValue;
        [SerializeField] Text _txtMoneyValue;
        [SerializeField] Button _btnRelease;
        [SerializeField] Text _txtReleaseValue;
        [SerializeField] Button _btnExtension;
        [SerializeField] Text _txtExtensionValue;

        /// <summary>
        /// The list row and this detail hold the same property, so a forced notify here also
        /// redraws that row.
        /// </summary>
        public ReactiveProperty<WorksRow> WorksRow;

        protected override void Start()
        {
            base.Start();
            AnalyticsManager.ContentScreen("仕事詳細", "WorkDetail");

            // Clicks that arrive while IsShown is false are dropped, so the buttons act only on a
            // shown detail.
            _btnRelease.OnClickAsObservable().Where(_ => IsShown).Subscribe(_ =>
            {
                SoundManager.PlaySE("OK");
                // When ReleaseWork returns false, the money-empty dialog opens and the method
                // returns before saving, so nothing is written.
                if (!WorksRow.Value.ReleaseWork())
                {
                    Dialog.OpenAsObservable(Dialog.Style.MoneyEmpty).Subscribe();
                    return;
                }
                Save();
            });

            _btnExtension.OnClickAsObservable().Where(_ => IsShown).Subscribe(_ =>
            {
                SoundManager.PlaySE("OK");
                if (!WorksRow.Value.ExtensionWork())
                {
                    // Concat opens the credit list only after the credit-empty dialog's observable
                    // completes, so the player sees the dialog first.
                    Dialog.OpenAsObservable(Dialog.Style.CreditEmpty).AsUnitObservable()
                        .Concat(CreditList.ShowContentsAsObservable().AsUnitObservable())
                        .Subscribe();
                    return;
                }
                Save();
            });

            // Runs for every non-null value, including the forced repeat of the same row that Save
            // sends after a successful save.
            WorksRow.Where(row => row != null).Subscribe(row =>
            {
                var isReleased = row.IsReleased();
                _txtName.text = row.Name;
                _txtTypeValue.text = row.Type;
                _txtTimeValue.text = row.Minute.Times();
                _txtMoneyValue.text = row.Money.Numbers();
                // The release button shows only while the job is locked, and the extension button
                // only once it is open and CanExtension is true, so the two never show together.
                _btnRelease.gameObject.SetActive(!isReleased);
                _txtReleaseValue.text = row.Release.Numbers();
                _btnExtension.gameObject.SetActive(isReleased && row.CanExtension());
                _txtExtensionValue.text = row.Extension.Numbers();
            }).AddTo(this);
        }

        void Save()
        {
            // The row is re-notified only when the Firebase save completes; if the save errors,
            // DoOnCompleted is skipped and the detail and row are not redrawn.
            DataManager.SaveAsObservable(MultiIoOptionTarget.Firebase)
                .DoOnCompleted(WorksRow.CurrentForceNotify)
                .Subscribe();
        }
    }
}
