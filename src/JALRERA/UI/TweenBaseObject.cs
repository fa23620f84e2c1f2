/*
 * Base for panels loaded by type name that are shown and closed with a tween. Subclasses extend
 * Start and call the base first. ShowContentsAsObservable loads prefabs/<T>, puts it under the
 * parent (the default canvas when none is given), hands the panel over before its Start, shows it
 * and completes once the panel has closed. The close button dismisses the panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using JALRERA.Manager;

namespace JALRERA.UI
{
    public class TweenBaseObject<T> : ContentChildren<T> where T : TweenBaseObject<T>
    {
        [Header("TweenBaseObject")]
        [SerializeField] protected Button _btnClose;
        [SerializeField] protected GameObject _animationContents;

        public event Action OnCloseStart = () => { };
        public event Action OnCloseComplete = () => { };

        /// <summary> True from Show until the close has completed (the close button's other listeners still see it). </summary>
        public bool IsShown { get; private set; }

        bool _isClosing;
        Action _onClosed;

        public static IObservable<T> ShowContentsAsObservable(Transform parent = null)
        {
            return Observable.Create<T>(observer =>
                CreateAsObservable().Subscribe(contents =>
                {
                    contents.SetParent(parent != null ? parent : UIManager.DefaultCanvas.transform);
                    contents.OnCloseComplete += observer.OnCompleted;
                    contents.Show();
                    observer.OnNext(contents);
                }, observer.OnError));
        }

        protected override void Awake()
        {
            base.Awake();
            // Wired here rather than in Start, so a subclass whose Start skips the base still
            // closes.
            if (_btnClose != null)
                _btnClose.OnClickAsObservable().Subscribe(_ =>
                {
                    SoundManager.PlaySE("Cancel");
                    Dismiss();
                }).AddTo(this);
        }

        protected virtual void Start()
        {
        }

        public void Show()
        {
            IsShown = true;
            gameObject.SetActive(true);
            ShowAnimation();
        }

        /// <summary> Closes the panel; a second call while it closes does nothing. </summary>
        public void Dismiss()
        {
            Close();
        }

        public void Close(Action onComplete = null)
        {
            if (!IsShown || _isClosing) return;
            _isClosing = true;
            _onClosed = onComplete;
            OnCloseStart();
            CloseAnimation();
        }

        protected virtual void ShowAnimation()
        {
            if (_animationContents == null) return;
            _animationContents.transform.localScale = Vector3.one * 0.5f;
            iTween.ScaleTo(_animationContents, iTween.Hash(
                "scale", Vector3.one, "time", 0.25f, "easetype", iTween.EaseType.easeOutBack));
        }

        protected virtual void CloseAnimation()
        {
            if (_animationContents == null)
            {
                CloseComplete();
                return;
            }
            iTween.ScaleTo(_animationContents, iTween.Hash(
                "scale", Vector3.zero, "time", 0.25f, "easetype", iTween.EaseType.easeInCirc,
                "oncomplete", "CloseComplete", "oncompletetarget", gameObject));
        }

        protected void CloseComplete()
        {
            IsShown = false;
            if (_onClosed != null) _onClosed();
            OnCloseComplete();
            Destroy(gameObject);
        }
    }
}
