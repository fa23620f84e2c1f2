/*
 * Confirms sending a staff member to a job: Yes dispatches the staff, saves, and closes this
 * detail and the job list; the staff row redraws through the shared CharactersRow.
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
    public class WorkingsDetail : TweenBaseObject<WorkingsDetail>
    {
        [SerializeField] Text _txtTitle;
        [SerializeField] Text _txtTimeValue;
        [SerializeField] Text _txtMoneyValue;
        [SerializeField] Button _btnYes;

        /// <summary>
        /// Both properties must hold values before Start, which reads CharactersRow.Value and
        /// Workings.Value directly.
        /// </summary>
        public ReactiveProperty<CharactersRow> CharactersRow;
        public ReactiveProperty<Workings> Workings;

        protected override void Start()
        {
            base.Start();
            AnalyticsManager.ContentScreen("仕事派遣確認", "WorkingsDetail");

            // The title, time and pay are written once here, so changing Workings after Start
            // leaves this text unchanged.
            var worksRow = Workings.Value.Work();
            _txtTitle.text = string.Format("{0}を「{1}」に派遣しますか？", CharactersRow.Value.Name, worksRow.Name);
            _txtTimeValue.text = worksRow.Minute.Times();
            _txtMoneyValue.text = worksRow.Money.Numbers();

            _btnYes.OnClickAsObservable().Where(_ => IsShown).Subscribe(_ =>
            {
                AnalyticsManager.SelectContent("ボタン", "派遣する");
                SoundManager.PlaySE("OK");
                // The dispatch changes the row in memory first, and the save that follows writes
                // it out.
                CharactersRow.Value.DispatchWork(worksRow.ID);
                DataManager.SaveAsObservable(MultiIoOptionTarget.Firebase)
                    .DoOnCompleted(() =>
                    {
                        // Only after the save completes is the row re-notified and this detail
                        // closed, so a failed save keeps the dialog open.
                        CharactersRow.CurrentForceNotify();
                        Dismiss();
                        // The job list is closed only if one is found in the scene;
                        // FindObjectOfType returns null when there is none.
                        var list = FindObjectOfType<WorkingsList>();
                        if (list != null) list.Dismiss();
                    })
                    .Subscribe();
            });
        }
    }
}
