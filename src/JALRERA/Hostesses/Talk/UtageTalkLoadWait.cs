/*
 * The loading screen shown after the boot while the talk's files download; no bundles are
 * downloaded, so it starts the talk on the next frame.
 */
using UnityEngine;
using UniRx;
using Utage;

namespace JALRERA.Hostesses.Talk
{
    public class UtageTalkLoadWait : UguiView
    {
        [SerializeField] UtageTalkBoot _boot;

        public void OpenOnBoot()
        {
            Open();
            Observable.IntervalFrame(1).First().Subscribe(_ =>
            {
                Close();
                _boot.BootMain();
            });
        }
    }
}
