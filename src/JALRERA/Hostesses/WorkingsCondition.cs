/*
 * The job shown on a staff row: the work's name and the time left, counted down every second on
 * engine time. IsWorkingsComplete turns true once the job is finished.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace JALRERA.Hostesses
{
    public class WorkingsCondition : MonoBehaviour
    {
        [SerializeField] Text _txtWorkName;
        [SerializeField] Text _txtRemainingTime;

        public readonly ReactiveProperty<Workings> Working = new ReactiveProperty<Workings>();
        public readonly BoolReactiveProperty IsWorkingsComplete = new BoolReactiveProperty();

        void Start()
        {
            Working.Subscribe(working =>
            {
                _txtWorkName.text = working != null ? working.Work().Name : "待機中";
                Refresh();
            }).AddTo(this);
            Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(_ => Refresh()).AddTo(this);
        }

        void Refresh()
        {
            var working = Working.Value;
            _txtRemainingTime.text = working != null ? working.RemainingTime().ToString(@"h\:mm\:ss") : string.Empty;
            IsWorkingsComplete.Value = working != null && working.IsFinished();
        }
    }
}
