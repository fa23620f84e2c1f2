/*
 * Draws one cast's bar in the event graph: the cast icon, a bar in the cast's theme colour, a rank
 * badge and an animated bar height. Each value pushed into CastGraphDataProperty redraws the row
 * and restarts the growth animation. The bar's height comes from the cast's money measured against
 * _maxTotal.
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
    public class CastGraphListRow : JALRERA.UI.ContentChildren<CastGraphListRow>
    {
        [SerializeField]
        Image _castGraphBar = null;

        [SerializeField]
        RawImage _imgCast = null;

        [SerializeField]
        public Text _txtNumber = null;

        [SerializeField]
        RawImage _imgRank = null;


        public ReactiveProperty<CastGraphData.GraphData> CastGraphDataProperty = new ReactiveProperty<CastGraphData.GraphData>();
        public LongReactiveProperty _maxTotal = new LongReactiveProperty();
        /// <summary>
        /// Handle of the running growth animation, kept so that a new data value can stop it.
        /// </summary>
        IDisposable _barGrowing;

        void Start()
        {
            CastGraphDataProperty.Subscribe(castGraphData =>
            {
                var castRow = Casts.GetRow(castGraphData.cast_id);
                _imgCast.LoadingTexture("sprites/casts/boxicon", castRow.ID);
                _castGraphBar.color = castRow.ThemeColor();
                // The bar is collapsed first, so each new value grows from zero instead of from
                // the last height.
                _castGraphBar.rectTransform.anchorMax = new Vector2(0, 0);

                // 順位によって順位のバッチを表示を付ける
                _txtNumber.gameObject.SetActive(true);
                _imgRank.gameObject.SetActive(true);
                switch (castGraphData.rank) {
                    // Rank 0 means no rank, so neither the number nor the badge is shown.
                    case 0:
                        _txtNumber.gameObject.SetActive(false);
                        _imgRank.gameObject.SetActive(false);
                    break;
                    // Ranks 1 to 3 load the medal "ID_<rank>" and colour the number gold, silver
                    // or bronze; rank 3, for example, shows "3位" in bronze.
                    case 1:
                        var rank1Path = "ID_" + castGraphData.rank;
                        _imgRank.LoadingTexture("sprites/rankings", rank1Path);
                        _txtNumber.text = castGraphData.rank.ToString()+ "位";
                        _txtNumber.color = Colors.lightYellow;
                        break;
                    case 2:
                        var rank2Path = "ID_" + castGraphData.rank;
                        _imgRank.LoadingTexture("sprites/rankings", rank2Path);
                        _txtNumber.text = castGraphData.rank.ToString()+ "位";
                        _txtNumber.color = Colors.silver;
                        break;
                    case 3:
                        var rank3Path = "ID_" + castGraphData.rank;
                        _imgRank.LoadingTexture("sprites/rankings", rank3Path);
                        _txtNumber.text = castGraphData.rank.ToString()+ "位";
                        _txtNumber.color = Colors.bronze;
                        break;
                    // Lower ranks show only the number, such as "7位", with no badge.
                    default:
                        _imgRank.gameObject.SetActive(false);
                        _txtNumber.text = castGraphData.rank.ToString() + "位";
                        break;
                }
                
                // After a 0.5s delay, the bar grows over 60 steps of 0.01s. Select and Scan turn
                // each tick into a running count from 1 to 60. A new value stops the earlier growth.
                if (_barGrowing != null) _barGrowing.Dispose();
                // AddTo(this) ties the animation to the row's GameObject, so it ends when the row
                // is destroyed.
                _barGrowing = Observable.Interval(TimeSpan.FromSeconds(0.01f))
                        // 0.5秒待機
                        .Delay(TimeSpan.FromSeconds(0.5f))
                        // 通知回数に 1 足す
                        .Select((ticks) => 1)
                        .Scan((sum, ticks) =>  sum + ticks)
                        .TakeWhile(ticks =>  ticks <= 60)
                        .Subscribe(ticks => 
                            {
                            // The bar height fraction is money / max_total, scaled by step / 60.
                            // For example, money 300, max_total 1200 and step 30 give 0.125. With
                            // no total yet the bar stays empty.
                            var rate = _maxTotal.Value == 0 ? 0 : (castGraphData.money * (ticks / 60.0f)) / (_maxTotal.Value*1.0f);
                            // _maxTotal is read on every tick, not captured, so a total set after
                            // the data, as CastGraphList sets it, still applies. An anchorMax x of
                            // 1 keeps the full width while y sets the height.
                            _castGraphBar.rectTransform.anchorMax = new Vector2(1,rate);
                            }).AddTo(this);
            });
        }
    }
}
