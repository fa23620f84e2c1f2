/*
 * The countdown of a reward row: while the reward cannot be taken, it shows the time left until
 * it can (from RemainingTimeHander), refreshed every second.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace JALRERA.UI
{
    public class RewardContents : MonoBehaviour
    {
        [SerializeField] Text _txtRemainingTime;

        public Func<bool> CanRewardHandler = () => true;
        public Func<TimeSpan> RemainingTimeHander = () => TimeSpan.Zero;

        void Start()
        {
            Refresh();
            Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(_ => Refresh()).AddTo(this);
        }

        void Refresh()
        {
            _txtRemainingTime.gameObject.SetActive(!CanRewardHandler());
            _txtRemainingTime.text = RemainingTimeHander().ToString(@"h\:mm\:ss");
        }
    }
}
