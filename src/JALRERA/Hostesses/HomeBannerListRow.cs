/*
 * One banner in the home carousel. CreateAsObservable builds a row and pushes a BannerData into
 * it. Start loads the banner image, uses data.url to decide whether the button is active or the
 * row is hidden, and handles clicks. A click with link_type 1 opens data.url externally.
 * Otherwise, for category_id 1 only, data.url selects an in-app action: the tutorial panel, the
 * premium purchase detail or the sales-event graph list. The image and button stay disabled until
 * a texture arrives.
 */
using System;
using JALRERA.Manager;
using JALRERA.UI;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.Hostesses
{
    public class HomeBannerListRow: ContentChildren<HomeBannerListRow>
    {
        [SerializeField] private RawImage _imgBanner;
        [SerializeField] private Button _btnBanner;
        public ReactiveProperty<BannerData> BannerData = new ReactiveProperty<BannerData>();

        /// <summary>
        /// Exposed so the parent list can invoke this row's click from its own contents button.
        /// </summary>
        public Button BtnBanner
        {
            get {return _btnBanner;}
        }
        public static IObservable<HomeBannerListRow> CreateAsObservable(BannerData bannerData)
        {
            return CreateAsObservable()
                .Do(row => row.BannerData.SetValueAndForceNotify(bannerData));
        }

        void Start()
        {
            _btnBanner.enabled = _imgBanner.enabled = false;
            // Empty data is skipped. Each new value starts its own image load, and Catch turns a
            // load failure into an empty result so the outer subscription keeps running.
            BannerData
                .Where(data => !data.IsEmpty())
                .SelectMany(data => ApiManager
                    .BannerLoadingAsObservable(data.image_path)
                    .DoOnError(exception => {
                        // A failed image load hides the row, but the row stays in the parent list
                        // and keeps its index slot; the row goes on taking banner data.
                        gameObject.SetActive(false);
                    })
                    .Catch((Exception exception) => Observable.Empty<Texture2D>())
                    .Do(texture =>
                    {
                        _imgBanner.enabled = true;
                        _imgBanner.texture = texture;
                        // "nothing" shows the image with an inactive button. "premium" hides the
                        // whole row when premium is already released for data.cast_level or the
                        // current EP is not 10. Every other url, including "SalesEvent", makes the
                        // button active.
                        switch (data.url)
                        {
                            case UrlType.Nothing:
                                _btnBanner.enabled = false;
                                break;

                            case UrlType.Premium:
                                var castData = Casts.CurrentData();
                                if (castData.IsPremiumReleased(data.cast_level) ||
                                    castData.ScenarioLevelsRow().EP != 10)
                                {
                                    _btnBanner.enabled = false;
                                    gameObject.SetActive(false);
                                }
                                else
                                {
                                    _btnBanner.enabled = true;
                                }
                                break;

                            case UrlType.SalesEvent:
                                _btnBanner.enabled = true;
                                break;

                            default:
                                _btnBanner.enabled = true;
                                break;
                        }
                    }))
                .Subscribe().AddTo(this);

            _btnBanner
                .OnClickAsObservable().Subscribe(_ =>
                {
                    // The banner is read at click time, so the latest pushed data decides the
                    // action.
                    var data = BannerData.Value;
                    if(data.link_type == 1)
                    {
                        // The click is logged even when url is empty; only the sound and OpenURL
                        // need a non-empty url.
                        AnalyticsManager.SelectContent("ホームバナー", data.url);
                        if(!string.IsNullOrEmpty(data.url))
                        {
                            SoundManager.PlaySE("OK");
                            Application.OpenURL(data.url);
                        }
                    }
                    else
                    {
                        // Only category 1 has in-app actions; other categories do nothing on
                        // click.
                        if (data.category_id == 1)
                        {
                            AnalyticsManager.SelectContent("ホームバナー", data.url);
                            switch (data.url)
                            {
                                case UrlType.Tutorial:
                                    SoundManager.PlaySE("OK");
                                    AnalyticsManager.SelectContent("バナー", "１章チュートリアル");
                                    TutorialHelpPanel.ForceShowAsObservable().Subscribe();
                                    break;

                                case UrlType.Premium:
                                    SoundManager.PlaySE("OK");
                                    AnalyticsManager.SelectContent("ボタン", "プレミアム購入");
                                    // The cast and chapter are captured at click time. When the
                                    // detail panel starts closing and premium is now released for
                                    // that chapter, the row hides itself.
                                    var castData = Casts.CurrentData();
                                    var scenarioChapter = castData.ScenarioLevelsRow().Chapter;
                                    CastPremiumDetail.ShowContentsAsObservable()
                                        .Subscribe(detail =>
                                        {
                                            detail.CastData.SetValueAndForceNotify(castData);
                                            detail.OnCloseStart += () =>
                                            {
                                                if(castData.IsPremiumReleased(scenarioChapter))
                                                {
                                                    _btnBanner.enabled = false;
                                                    gameObject.SetActive(false);
                                                }
                                            };
                                        });
                                    break;

                                case UrlType.SalesEvent:
                                    SoundManager.PlaySE("OK");
                                    AnalyticsManager.SelectContent("バナー", "イベント");
                                    // The static event ID must be set before the list is shown so
                                    // the list opens on this banner's event.
                                    CastGraphList.eventID = data.id;
                                    CastGraphList.ShowContentsAsObservable().Subscribe();
                                    break;
                            }
                        }
                    }
                }).AddTo(this);
        }

        /// <summary>
        /// url values are compared with a case-sensitive string switch, so they must match these
        /// constants exactly.
        /// </summary>
        static class UrlType
        {
            internal const string Nothing = "nothing";
            internal const string Premium = "premium";
            internal const string Tutorial = "tutorial";
            internal const string SalesEvent = "SalesEvent";
        }
    }
}
