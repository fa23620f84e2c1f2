/*
 * A part of a screen that is shown with a tween and closed by its own close button, such as an
 * information panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using JALRERA.Manager;

namespace JALRERA.UI
{
    public class TweenAnimeObject : MonoBehaviour
    {
        [SerializeField] Button _btnClose;

        void Awake()
        {
            _btnClose.OnClickAsObservable().Subscribe(_ =>
            {
                SoundManager.PlaySE("Cancel");
                iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.zero, "time", 0.25f,
                    "oncomplete", "Hide", "oncompletetarget", gameObject));
            }).AddTo(this);
        }

        public void Show()
        {
            gameObject.SetActive(true);
            transform.localScale = Vector3.zero;
            iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one, "time", 0.25f, "easetype", iTween.EaseType.easeOutBack));
        }

        void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
