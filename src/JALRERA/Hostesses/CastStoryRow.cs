/*
 * Shows one chapter button in a cast's story list, locked or unlocked, and opens CastStoryDetail
 * for that chapter when pressed. CreateAsObservable creates the row and pushes the given data into
 * it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx;
using System;
using System.Linq;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    public class CastStoryRow : JALRERA.UI.ContentChildren<CastStoryRow>
    {
        [SerializeField]
        Image _imgBackground = null;

        [SerializeField]
        Text _txtChapter = null;

        [SerializeField]
        Button _btnContents = null;

        [SerializeField]
        RawImage _imgPremiumStar = null;

        public ReactiveProperty<CastStoryData> CastStoryData = new ReactiveProperty<CastStoryData>();

        public static IObservable<CastStoryRow> CreateAsObservable(CastStoryData castStoryData)
        {
            return CreateAsObservable().Do(row =>
            {
                row.CastStoryData.SetValueAndForceNotify(castStoryData);
            });
        }

        void Start()
        {
            targetObject = _btnContents.gameObject;
            // Clicks do nothing while no data is set. The detail popup receives this row's
            // property object itself.
            _btnContents.OnClickAsObservable().Where(_ => !CastStoryData.Value.IsEmpty()).Subscribe(_ =>
            {
                Manager.AnalyticsManager.SelectContent("ボタン", CastStoryData.Value.Chapter + "章");
                Manager.SoundManager.PlaySE("OK");
                JALRERA.UI.TweenBaseObject<CastStoryDetail>.ShowContentsAsObservable(null).Subscribe(detail=> {
                    detail.CastStoryData = CastStoryData;
                });
            });

            // Selection through the base class presses the button, but only while the button is
            // active and enabled, so a locked row ignores it.
            selectedObserver.Where(_ => _btnContents.isActiveAndEnabled).Subscribe(_ =>
            {
                _btnContents.onClick.Invoke();
            });


            CastStoryData.Where(a => a.IsEmpty() == false).Subscribe(data =>
            {
                var isUnlocked = data.IsReleased();
                // The cast's last chapter unlocks on reaching the maximum level, not through the
                // scenario level; with a MaxChapter of 5, chapter 5 is decided by IsLevelMax.
                if (data.Chapter == data.CastsRow().MaxChapter)
                {
                    isUnlocked = data.CastData().IsLevelMax();
                }
                // Disabling the Button component, not the GameObject, keeps the row visible but
                // stops its clicks.
                this._btnContents.enabled = isUnlocked;
                _txtChapter.text = string.Format("{0}章", data.Chapter);
                _txtChapter.color = isUnlocked ? Colors.lightYellow : Color.white;
                // Only the locked background is loaded here; an unlocked row keeps the picture it
                // already had.
                if (isUnlocked == false)
                {
                    _imgBackground.LoadingTexture("sprites/casts/album/storybg", "Empty");
                }
                _imgPremiumStar.gameObject.SetActive(data.IsPremiumReleased());
            }).AddTo(this);
        }
    }
}
