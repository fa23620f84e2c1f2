/*
 * Shows the daily bonus. ShowAsObservable asks the save data for the day's reward, and when one is
 * given and tickets are below their maximum it opens this panel, which refills the tickets, plays
 * the get-image animation and then opens an OK dialog whose callback closes the panel. After the
 * close animation the data is saved to Firebase, and only then does the observable emit once and
 * complete. When no panel is shown, it emits at once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using JALRERA.Manager;
using UniRx;

namespace JALRERA.UI
{
    public class DailyBonusPanel : TweenBaseObject<DailyBonusPanel>
    {
        [SerializeField] Text _txtValue;
        [SerializeField] RawImage _imgItem;
        [SerializeField] RawImage _imgGet;

        Action _onComplete;

        protected override void Start()
        {
            base.Start();
            // The close button is disabled, so the panel closes through the dialog.
            _btnClose.enabled = false;
            this.ContentsUpdate();
        }

        protected void ContentsUpdate()
        {
            // Tickets are refilled before the animation starts, so the save that runs after
            // closing includes them.
            DataManager.SaveData.RecoveryTicket();
            _imgGet.gameObject.SetActive(false);
            
            PlayGetAnimation(() => 
            {
                Dialog.Open(DialogStyle.OK, "「キャバクラチケット」を\n全回復しました！", null, obj => Dismiss());
            });
        }

        protected override void ShowAnimation()
        {
            _animationContents.transform.localPosition = new Vector2(0f, 2000f);
            // Slides in from y 2000 to y 100 in local space over one second.
            iTween.MoveTo(_animationContents.gameObject, iTween.Hash(
                "y", 100f, "islocal",true, "time", 1f,"easeType", iTween.EaseType.easeOutCubic
                ));
        }

        protected override void CloseAnimation()
        {
            // iTween calls CloseComplete on this object by name when the slide-out ends.
            iTween.MoveTo(_animationContents.gameObject, iTween.Hash(
                "y", 2000f, "islocal", true, "time", 1f, "oncomplete", "CloseComplete", "oncompletetarget", gameObject,
                "easeType", iTween.EaseType.easeOutCubic
            ));
        }

        private void PlayGetAnimation(Action onComplete)
        {
            this._onComplete = onComplete;

            _imgGet.gameObject.SetActive(true);
            _imgGet.transform.localScale = Vector3.zero;
            // After a one-second delay OnStartAnimation sets the scale to 3, and the elastic tween
            // then brings it to 1 over one second. iTween finds both callbacks by name, so
            // renaming them stops them from being called.
            iTween.ScaleTo(_imgGet.gameObject, iTween.Hash(
                "scale", Vector3.one, "islocal", true, "delay", 1f, "time", 1f,
                "onstart", "OnStartAnimation", "onstarttarget", gameObject,
                "oncomplete", "OnCompleteAnimation", "oncompletetarget", gameObject,
                "easeType", iTween.EaseType.easeOutElastic
            ));
        }

        private void OnStartAnimation()
        {
            _imgGet.transform.localScale = Vector3.one * 3f;
        }

        private void OnCompleteAnimation()
        {
            _imgGet.transform.localScale = Vector3.one;

            if(_onComplete != null)
            {
                _onComplete();
            }
        }

        public static IObservable<Unit> ShowAsObservable() {
            return Observable.Create<Unit>(observer => {
                DataManager.SaveData.ProvideDailyBonus(onReward => {
                    if (onReward && DataManager.SaveData.CabaretClubTicket < Hostesses.SaveData.MaxCabaretClubTicket)
                    {
                        TweenBaseObject<DailyBonusPanel>.ShowContentsAsObservable(null)
                            .Subscribe(panel => panel.OnCloseComplete += () =>
                                {
                                    DataManager.SaveAsObservable(Network.IO.MultiIoOptionTarget.Firebase)
                                        .DoOnCompleted(() => {
                                            observer.OnNext(Unit.Default);
                                            observer.OnCompleted();
                                        })
                                        .Subscribe();
                                }
                        );
                    } else {
                        observer.OnNext(Unit.Default);
                        observer.OnCompleted();
                    }
                });
                // The empty disposable means unsubscribing does not cancel the bonus request or
                // the save.
                return Disposable.Create(() =>{});
            });  
        }
    }
}
