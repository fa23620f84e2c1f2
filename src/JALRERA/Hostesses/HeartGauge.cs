/*
 * Drives a two-sided heart gauge (a point bar and a love bar) and a story label from the CastData
 * held in CastDataProperty. Setting that property redraws everything at once.
 * GaugeUpdateAsObservable and GetGaugeValuesAsObservable instead play animator-driven fill
 * animations through AnimatePointGaugeAsObservable and emit once the bars have settled. Both of
 * these turn UIManager.EventSystemEnable off when called and turn it back on only when the
 * returned observable finishes, so the caller must subscribe to restore input. Each bar's animator
 * trigger and fill timer start when the method is called, not when the observable is subscribed.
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
    public class HeartGauge: ContentChildren<HeartGauge>
    {
        /// <summary>
        /// The only input for the gauges. Start ignores null values, so pushing null leaves the
        /// current display unchanged.
        /// </summary>
        public ReactiveProperty<CastData> CastDataProperty = new ReactiveProperty<CastData>();
        [Header("Story")]
        [SerializeField] private Text _txtStoryValue;
        [SerializeField] private Image _imgHeartLampFull; 

        [Header("Point")]
        [SerializeField] private Animator _animatorPoint;
        [SerializeField] private Image _imgPointGauge;
        [SerializeField] private Text _txtPointValue;

        [Header("Love")]
        [SerializeField] private Animator _animatorLove;
        [SerializeField] private Image _imgLoveGauge;
        [SerializeField] private Text _txtLoveValue;

        void Start()
        {
            // The lamp stays hidden until a CastData value shows the cast can level up or is at
            // max level.
            _imgHeartLampFull.enabled = false;
            CastDataProperty.Where(a => a != null)
                .Subscribe(castData =>
                {
                    // At max level both bars are forced full. The point bar grows through
                    // anchorMax.x and the love bar through anchorMin.x, so Vector2.one and
                    // Vector2.zero cover each bar's whole width.
                    if(castData.IsLevelMax())
                    {
                        _txtStoryValue.text = "Complete!!";
                        _imgHeartLampFull.enabled = true;
                        _imgPointGauge.rectTransform.anchorMax = Vector2.one;
                        _imgLoveGauge.rectTransform.anchorMin = Vector2.zero;

                        _txtLoveValue.text = "MAX";
                        _txtPointValue.text = "MAX";
                        _animatorPoint.SetBool("IsOver", true);
                        _animatorLove.SetBool("IsOver", true);
                    }
                    else
                    {
                        // In the first scenario chapter inside the CabaretClubTalk scene, the bars
                        // and lamp are left untouched and only the story label is refreshed.
                        if(!(castData.IsScenarioFirstChapter() &&
                            SceneName.ActiveNow == SceneName.CabaretClubTalk))
                        {
                            // SetGaugeValues treats 1.0 and above as a full bar showing "MAX".
                            var rate = castData.FavorabilityData();
                            SetGaugeValues(true, rate.Money.Percentage());
                            SetGaugeValues(false, rate.Love.Percentage());
                            _imgHeartLampFull.enabled = castData.CanLevelUP();
                        }

                        UpdateStoryValues();
                    }
                })
                .AddTo(this);
        }

        /// <summary>
        /// Replays the "Start" animation for both bars with nothing added, then relights the lamp
        /// when the cast can level up or is at max level.
        /// </summary>
        public IObservable<Unit> GaugeUpdateAsObservable()
        {
            UIManager.EventSystemEnable = false;
            return Observable.Create<Unit>(observer =>
            {
                return Observable
                    .WhenAll(
                        AnimateMoneyGaugeAsObservable(),
                        AnimateLoveGaugeAsObservable()
                    )
                    .Subscribe(_ =>
                    {
                        UIManager.EventSystemEnable = true;
                        _imgHeartLampFull.enabled = (CastDataProperty.Value.CanLevelUP() || CastDataProperty.Value.IsLevelMax());
                        observer.OnNext(Unit.Default);
                        observer.OnCompleted();
                    });
            });
        }
        /// <summary>
        /// A negative argument skips that bar, and the default of -1 skips it. Zero still plays the
        /// "Get" animation with no growth. For example, point = 30 with love left at -1 animates
        /// only the point bar and adds 30 to Point.
        /// </summary>
        public IObservable<Unit> GetGaugeValuesAsObservable(int point = -1, int love = -1)
        {
            UIManager.EventSystemEnable = false;
            var observables = new List<IObservable<Unit>>();

            if (0 <= point)
            {
                observables.Add(AnimateMoneyGaugeAsObservable(point, false));
                // The gain is added after AnimateMoneyGaugeAsObservable has already computed its
                // interval from the earlier data.
                CastDataProperty.Value.Point += point;
            }
            if(0 <= love)
            {
                observables.Add(AnimateLoveGaugeAsObservable(love, false));
                CastDataProperty.Value.Love += love;
            }

            return Observable.Create<Unit>(observer =>
            {
                return Observable
                    .WhenAll(observables)
                    .DoOnCompleted(() =>
                    {
                        _imgHeartLampFull.enabled = (CastDataProperty.Value.CanLevelUP() || CastDataProperty.Value.IsLevelMax());
                        UIManager.EventSystemEnable = true;
                    })
                    .Subscribe(observer);
            });
        }

        /// <summary>
        /// isMoney selects the point or love animator and data. With isStart set, a bar whose
        /// Current is 0 returns an empty observable at once and starts no timer. Otherwise "Start"
        /// or "Get" is triggered. A state watcher and a fill timer then run in parallel. The
        /// returned observable checks both flags every frame and completes when both are false.
        /// </summary>
        IObservable<Unit> AnimatePointGaugeAsObservable(bool isMoney, int addPoint = 0, bool isStart = true)
        {
            var animator = isMoney ? _animatorPoint : _animatorLove;
            var pointData = isMoney ? CastDataProperty.Value.FavorabilityData().Money : CastDataProperty.Value.FavorabilityData().Love;

            if (isStart)
            {
                if(0 < pointData.Current)
                {
                    animator.SetTrigger("Start");
                }
                else
                {
                    return Observable.Empty<Unit>();
                }
            }
            else
            {
                animator.SetTrigger("Get");
            }

            var intervalPoint = pointData.Interval(addPoint);
            var isAnimated = true;
            var isGaugeAnimated = true;
            // State-enter events are throttled by 0.1 s, so only the last state in a burst counts.
            // Entering "Normal" or this bar's "Normal_Point" or "Normal_Love" state marks the
            // animation done and clears any leftover "Start" trigger. Any other state marks it
            // running again.
            var animeDisposable = animator
                .GetBehaviour<StateMachineObservalbes>()
                .OnStateEnterObservable
                .Throttle(TimeSpan.FromSeconds(0.1f))
                .Subscribe(stateInfo =>
                {
                    if (stateInfo.IsName("Base Layer.Normal"))
                    {
                        animator.ResetTrigger("Start");
                        isAnimated = false;
                    }
                    else if (stateInfo.IsName(isMoney? "Base Layer.Normal_Point" : "Base Layer.Normal_Love"))
                    {
                        animator.ResetTrigger("Start");
                        isAnimated = false;
                    }
                    else
                    {
                        isAnimated = true;
                    }
                });

            // After a 1.5 s delay, ticks every 0.01 s are counted as 1, 2 and so on by Scan, and
            // TakeWhile stops after 60. For example, with Current 40, interval 20, Next 100 and
            // tick 30, the fill is (40 + 20 × 0.5) / 100 = 0.5.
            var gaugeDisposable = Observable
                .Interval(TimeSpan.FromSeconds(0.01f))
                .Delay(TimeSpan.FromSeconds(1.5f))
                .Select(ticks => 1)
                .Scan((sum, ticks) => sum + ticks)
                .TakeWhile(ticks => ticks <= 60)
                .Subscribe(ticks =>
                {
                    float percent;
                    if(ticks < 60)
                    {
                        percent = (pointData.Current + intervalPoint * (ticks / 60f)) / pointData.Next;
                    }
                    else
                    {
                        isGaugeAnimated = false;
                        // The last tick uses the exact total. A result of 1.0 or more fires
                        // "Full"; anything less clears that trigger.
                        percent = (float)(pointData.Current + intervalPoint) / (float)pointData.Next;
                        if(1.0f <= percent)
                        {
                            animator.SetTrigger("Full");
                        }
                        else
                        {
                            animator.ResetTrigger("Full");
                        }
                    }

                    SetGaugeValues(isMoney, percent);
                });

            return Observable.Create<Unit>(observer =>
            {
                // The Update subscription is tied to this component, so destroying the gauge ends
                // the wait without emitting.
                return this
                    .UpdateAsObservable()
                    .Where(_ => !isAnimated && !isGaugeAnimated)
                    .Subscribe(_ =>
                    {
                        // Disposing here stops the state watcher and the fill timer once both have
                        // reported done.
                        if (animeDisposable != null) animeDisposable.Dispose();
                        if (gaugeDisposable != null) gaugeDisposable.Dispose();

                        observer.OnNext(Unit.Default);
                        observer.OnCompleted();
                    })
                    .AddTo(this);
            });
        }

        IObservable<Unit> AnimateMoneyGaugeAsObservable(int addMoney = 0, bool isStart = true)
        {
            return AnimatePointGaugeAsObservable(true, addMoney, isStart);
        }
        IObservable<Unit> AnimateLoveGaugeAsObservable(int addLove = 0, bool isStart = true)
        {
            return AnimatePointGaugeAsObservable(false, addLove, isStart);
        }
        /// <summary>
        /// The point bar grows rightward by setting anchorMax.x to percent. The love bar grows
        /// leftward from the right edge by setting anchorMin.x to 1 - percent; for example, 0.25
        /// gives 0.75 and covers the right quarter. IsOver is only written when it changes.
        /// </summary>
        void SetGaugeValues(bool isMoney, float percent)
        {
            var isOver = (1.0f <= percent);
            if (isMoney)
            {
                _imgPointGauge.rectTransform.anchorMax = new Vector2(percent, 1);

                _txtPointValue.text = isOver ? "MAX" : percent.Percent();
                if (_animatorPoint.GetBool("IsOver") != isOver)
                {
                    _animatorPoint.SetBool("IsOver", isOver);
                }
            }
            else
            {
                // The offset is zeroed so that only the anchors set the love bar's extent.
                _imgLoveGauge.rectTransform.anchoredPosition = Vector2.zero;
                _imgLoveGauge.rectTransform.anchorMin = new Vector2(1- percent, 0);

                _txtLoveValue.text = isOver ? "MAX" : percent.Percent();
                if (_animatorLove.GetBool("IsOver") != isOver)
                {
                    _animatorLove.SetBool("IsOver", isOver);
                }
            }
        }
        /// <summary>
        /// The label reads "Chapter - EP" from the cast's current scenario level row.
        /// </summary>
        void UpdateStoryValues()
        {
            var row = CastDataProperty.Value.ScenarioLevelsRow();
            _txtStoryValue.text = $"{row.Chapter} - {row.EP}";
        }
    }
}
