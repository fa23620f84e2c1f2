/*
 * Shows a horizontally paged banner carousel. The two static factories fetch banner data, either
 * for a cast or for a sales event, create the list, parent it and push the data into _bannersData.
 * Start builds everything around a single bunnerIndex: each change shows or hides Prev and Next,
 * gives the scroll rect a velocity toward the new page and, half a second later, snaps the content
 * to index × contentsWidth. A one-second ticker turns the page after four idle seconds and wraps
 * back to the first page at the end. The central contents button forwards a click to the row at
 * the current index.
 */
using System;
using System.Collections.Generic;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.Hostesses
{
    public class HomeBannerList: BaseListContents<HomeBannerList>
    {
        [SerializeField] private Button _btnContents;
        [SerializeField] private Button _btnPrev;
        [SerializeField] private Button _btnNext;

        /// <summary>
        /// Pushed with SetValueAndForceNotify, so resending equal data still rebuilds the rows.
        /// </summary>
        private readonly ReactiveProperty<BannersData> _bannersData = new ReactiveProperty<BannersData>();

        /// <summary>
        /// Requests banners using the cast ID, its current scenario chapter and the app bundle
        /// version. When no banner is enabled, the created list is neither shown nor parented, and
        /// an error is sent to the observer.
        /// </summary>
        public static IObservable<HomeBannerList> ShowContentsAsObservable(Transform parent, CastData castData)
        {
            return Observable.Create<HomeBannerList>(observer =>
            {
                return ApiManager
                    .BannersAsObservable(castData.CastID, castData.ScenarioLevelsRow().Chapter, AppSettings.AppBundleVersion)
                    .SelectMany(bannersData =>
                        CreateAsObservable()
                            .Do(contents =>
                                {
                                    if (0 < bannersData.EnableBannersCount)
                                    {
                                        contents.Show();
                                        contents.SetParent(parent);
                                        contents._bannersData.SetValueAndForceNotify(bannersData);
                                    }
                                else 
                                    {
                                        observer.OnError(new Exception("Not enough banners"));
                                    }
                                }))
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// Same flow as ShowContentsAsObservable, but for sales-event banners, which need no cast
        /// parameters.
        /// </summary>
        public static IObservable<HomeBannerList> ShowEventContentsAsObservable(Transform parent)
        {
            return Observable.Create<HomeBannerList>(observer =>
            {
                return ApiManager
                    .GetSalesEventBannerDataAsObservable()
                    .SelectMany(bannersData =>
                        CreateAsObservable()
                            .Do(contents =>
                            {
                                if (0 < bannersData.EnableBannersCount)
                                {
                                    contents.Show();
                                    contents.SetParent(parent);
                                    contents._bannersData.SetValueAndForceNotify(bannersData);
                                }
                                else
                                {
                                    observer.OnError(new Exception("Not enough banners"));
                                }
                            }))
                    .Subscribe(observer);
            });
        }

        protected override void Start()
        {
            base.Start();

            // State shared by the closures below: the current page (-1 when there are no banners),
            // the page width (-1 until the first row is measured), the time of the last page
            // change, the created rows and the pending snap timer.
            var bunnerIndex = new IntReactiveProperty(0);
            var contentsWidth = -1.0f;
            var refreshTimer = DateTime.MinValue;
            var homeBannerListRows = new List<HomeBannerListRow>();
            IDisposable disporsable = null;

            // Runs once a second and acts when more than 4 s have passed since refreshTimer.
            // Because refreshTimer starts at DateTime.MinValue, the first tick turns the page at
            // once. Next is clicked when visible. On the last page only Prev is visible, so the
            // index wraps to 0. With a single banner both are hidden and nothing happens.
            Observable
                .Interval(TimeSpan.FromSeconds(1))
                .Select(_ => DateTime.Now)
                .Subscribe(now =>
                {
                    if(refreshTimer.AddSeconds(4).CompareTo(now) < 0)
                    {
                        refreshTimer = now;
                        if (_btnNext.isActiveAndEnabled)
                        {
                            _btnNext.onClick.Invoke();
                        }
                        else if (_btnPrev.isActiveAndEnabled)
                        {
                            bunnerIndex.SetValueAndForceNotify(0);
                        }
                    }
                })
                .AddTo(this);

            // Pairwise swallows the initial 0, so only later index pushes reach this handler.
            bunnerIndex
                .Pairwise()
                .Where(_ => _bannersData.Value != null)
                .Subscribe(index =>
                {
                    refreshTimer = DateTime.Now;

                    // With 3 banners and index 2, Prev shows and Next hides. With no banners the
                    // index is -1, which also matches this branch (-1 + 1 == 0) and hides both
                    // buttons.
                    if (index.Current + 1 == _bannersData.Value.EnableBannersCount)
                    {
                        _btnPrev.gameObject.SetActive(1 < _bannersData.Value.EnableBannersCount);
                        _btnNext.gameObject.SetActive(false);
                    }
                    else if (index.Current <= 0)
                    {
                        _btnPrev.gameObject.SetActive(false);
                        _btnNext.gameObject.SetActive(1 < _bannersData.Value.EnableBannersCount);
                    }
                    else
                    {
                        _btnPrev.gameObject.SetActive(1 < _bannersData.Value.EnableBannersCount);
                        _btnNext.gameObject.SetActive(1 < _bannersData.Value.EnableBannersCount);
                    }
                    // Note: 不感出現を回避するために500 msごとに初期化する。
                    if (disporsable != null)
                    {
                        disporsable.Dispose();
                        disporsable = null;
                    }
                    // Each new page change cancels the pending snap, so only the latest change
                    // repositions the content. For example, a width of 600 at index 2 places the
                    // content at x = 1200.
                    disporsable = Observable
                        .TimerWithSeconds(0.5f)
                        .DoOnCompleted(() =>
                        {
                            // Note: 初期化速度が速すぎると画面がバグるので
                            //       バナーを移動させた後に
                            //       サイズと場所を初期化する。
                            _scrollRect.velocity = Vector2.zero;
                            _rectContentsParent.anchoredPosition =
                                Vector2.right *
                                contentsWidth *
                                index.Current;
                        })
                        .Subscribe()
                        .AddTo(this);

                    // Moving to a non-zero page pushes by 1900 per step. Returning to page 0
                    // pushes left by 1950 × the previous index, so wrapping from page 2 gives
                    // -3900.
                    _scrollRect.velocity +=
                        index.Current != 0 ?
                            Vector2.right * 1900.0f * (index.Current - index.Previous) :
                            Vector2.left * 1950.0f * index.Previous;
                })
                .AddTo(this);

            _bannersData
                .Where(data => data != null)
                .Subscribe(data =>
                {
                    // Each data push rebuilds the list: the old rows and children are cleared
                    // before new rows are created from data.banners.
                    homeBannerListRows.Clear();
                    _rectContentsParent.RemoveChildrens();
                    data
                        .banners
                        .ToObservable(Scheduler.DefaultSchedulers.Iteration) //CPUに負荷をかけないように
                        .SelectMany(HomeBannerListRow.CreateAsObservable)
                        .Subscribe(row =>
                        {
                            homeBannerListRows.Add(row);
                            row.SetParent(_rectContentsParent);
                            
                            // The width is measured once, from the first row's LayoutElement, and
                            // reused for every page.
                            if (contentsWidth == -1.0f)
                            {
                                contentsWidth = row.GetComponent<LayoutElement>().preferredWidth;
                            }
                        });

                    // Forced so the pages update even when the index value is unchanged: 0 for the
                    // first banner, or -1 when none is enabled.
                    bunnerIndex.SetValueAndForceNotify(data.EnableBannersCount <= 0 ? -1 : 0);
                });

            // The click is forwarded only while the index points inside the rows created so far.
            _btnContents
                .OnClickAsObservable()
                .Where(_ => 0 <= bunnerIndex.Value && bunnerIndex.Value < homeBannerListRows.Count)
                .Subscribe(_ =>
                {
                    homeBannerListRows[bunnerIndex.Value].BtnBanner.onClick.Invoke();
                });

            // Prev and Next do not check bounds themselves; the index handler hides whichever
            // button would leave the range.
            _btnPrev
                .OnClickAsObservable()
                .Subscribe(_ =>
                {
                    bunnerIndex.SetValueAndForceNotify(bunnerIndex.Value - 1);
                });
            
            _btnNext
                .OnClickAsObservable()
                .Subscribe(_ =>
                {
                    bunnerIndex.SetValueAndForceNotify(bunnerIndex.Value + 1);
                });
        }

        /// <summary>
        /// Slides the list in from x = -1500 in local space, starting after 0.6 s and lasting 0.6
        /// s, with an easeOutBack overshoot.
        /// </summary>
        protected override void ShowAnimation()
        {
            iTween.MoveFrom(_animationContents, iTween.Hash(
                "x", -1500,
                "easetype", iTween.EaseType.easeOutBack,
                "delay", 0.6f,
                "time", 0.6f,
                "islocal", true));
        }
    }
}
