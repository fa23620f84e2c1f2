/*
 * Album screen for one cast. Each non-null value of CastsRow refreshes the background, premium
 * banner and heart gauge, then rebuilds three lists: one story row per chapter, the cast's stills,
 * and event stills fetched from the server. Event stills pass through the shared
 * DataManager.EventStillDataProperty. The API result is pushed there, and a separate subscription
 * builds the rows and shows the section title. The premium button opens a purchase detail and
 * compares the premium release count before and after to decide whether to refresh. CastsRow has
 * no initializer, so it must hold a property by the time Start subscribes to it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Network;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    public class CastAlbum : BaseListContents<CastAlbum>
    {
        [Header("Premium")]
        [SerializeField]
        private Image _imgPremium;
        [SerializeField]
        private Button _btnPremium;
        [Header("AlbumContents")]
        [SerializeField]
        private Image _imgBackground;
        [SerializeField]
        private HeartGauge _heartGauge;
        [Header("AlbumListContents")]
        [SerializeField]
        private RectTransform _rectStoryParent;
        [SerializeField]
        private RectTransform _rectStillParent;
        [SerializeField]
        private GameObject _titleEventStill;
        [SerializeField]
        private RectTransform _rectEventStillParent;

        public static ReactiveProperty<List<EventStillData>> EventStillData;
        public ReactiveProperty<CastsRow> CastsRow;

        protected override void Start()
        {
            base.Start();

            AnalyticsManager.ContentScreen("キャストアルバム", "CastAlbum");
            // The event still title stays hidden until a non-empty event still list arrives
            // through the subscription at the end of Start.
            _titleEventStill.SetActive(false);

            // Pushing null only resets the shared value. The filter on EventStillDataProperty
            // drops null, so no rows are built from it.
            _btnClose
                .OnClickAsObservable()
                .Where(_ => IsShown)
                .Subscribe(_ => { DataManager.EventStillDataProperty.SetValueAndForceNotify(null); });

            _btnPremium
                .OnClickAsObservable()
                .Subscribe(_ => { 
                    AnalyticsManager.SelectContent("ボタン", "プレミアム購入");
                    SoundManager.PlaySE("OK");

                    // The count is captured before the detail opens, so the close handler can tell
                    // whether a purchase added a release.
                    var premiumCount = CastsRow.Value.Data().ReleasePremium.Count;

                    TweenBaseObject<CastPremiumDetail>.ShowContentsAsObservable(null)
                        .Subscribe(detail => {
                            detail.CastData.SetValueAndForceNotify(CastsRow.Value.Data());
                            detail.OnCloseStart += () =>
                            {
                                // For example, 2 releases before and 3 after means something was
                                // bought. The button is hidden and CastsRow is re-emitted, so
                                // every section rebuilds from the updated data.
                                if (premiumCount != CastsRow.Value.Data().ReleasePremium.Count)
                                {
                                    _btnPremium.gameObject.SetActive(false);
                                    CastsRow.CurrentForceNotify();
                                }
                            };
                        });
                });

            CastsRow
                .Where(a => a != null)
                .Subscribe(castsRow => {
                    var castData = castsRow.Data();
                    _heartGauge.CastDataProperty.SetValueAndForceNotify(castData);
                    // The premium button is shown only while CanPremiumPurchase holds for this
                    // cast's data.
                    _btnPremium.gameObject.SetActive(castData.CanPremiumPurchase());

                    // Viewの更新をここで!
                    _imgBackground.LoadingTexture("sprites/casts/panelbackground", castsRow.ID);
                    _imgPremium.LoadingTexture("sprites/casts/banners/premium", castsRow.ID);

                    // Each container is emptied before rebuilding, so a forced re-notification of
                    // CastsRow does not duplicate rows.
                    _rectStoryParent.RemoveChildrens();
                    // Range(1, MaxChapter) yields chapters 1 through MaxChapter, so MaxChapter 3
                    // gives rows for 1, 2 and 3, and 0 gives none.
                    Observable.Range(1, castsRow.MaxChapter)
                        .SelectMany(a => CastStoryRow.CreateAsObservable(new CastStoryData(castsRow.ID, a)))
                        .Subscribe(row => { SetScrollContents(row, _rectStoryParent); });

                    _rectStillParent.RemoveChildrens();
                    CastStills.Rows(castsRow.ID)
                        .ToObservable()
                        .SelectMany(CastStillRow.CreateAsObservable)
                        .Subscribe(row => { SetScrollContents(row, _rectStillParent); });

                    // The event still section is cleared and hidden before the fetch. Only the
                    // EventStillDataProperty subscription can fill it again.
                    _rectEventStillParent.RemoveChildrens();
                    _titleEventStill.SetActive(false);
                    // A request error or result error is mapped to null, which the filter below
                    // drops, so the event still section stays hidden.
                    ApiManager.GetSalesEventStillDataAsObservable(castData.CastID)
                        .Select(data => !data.IsError && !data.IsResultError ? data.eventStills : null)
                        .Subscribe(eventStills => {
                            DataManager.EventStillDataProperty.SetValueAndForceNotify(eventStills);
                        });
                })
                .AddTo(this);

            // An empty list is filtered out just like null, so a cast without event stills keeps
            // the title hidden.
            DataManager.EventStillDataProperty
                .Where(a => a != null && 0 < a.Count)
                .Subscribe(eventStills => {
                    eventStills.ToObservable()
                    .SelectMany(CastStillRow.CreateWithEventStillAsObservable)
                    .Subscribe(row => { SetScrollContents(row, _rectEventStillParent); });

                    _titleEventStill.SetActive(true);
                })
                .AddTo(this);
        }
    }
}
