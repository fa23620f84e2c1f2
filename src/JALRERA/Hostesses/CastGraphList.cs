/*
 * Builds the screen for a fixed sales event. It requests the event data from the API, keeps it in
 * _castGraphDataProperty, and shows one of four lists chosen by a row of toggles. A toggle's index
 * in _typeToggles and a parent's index in _typeParents both map to the ListType value, so the two
 * lists and the enum must stay in the same order. Each change of ListTypeProperty, and each new
 * data value, clears every parent, shows only the matching one and fills it with fresh rows.
 * Nothing is built while the data is empty.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using UniRx;
using System;
using LitJson;
using System.Linq;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    public class CastGraphList : UI.BaseListContents<CastGraphList>
    {
        [SerializeField]
        Text _txtTitle = null;

        [SerializeField]
        Text _txtDiscription = null;

        [SerializeField]
        List<RectTransform> _typeParents;
        [SerializeField]
        List<Toggle> _typeToggles;

        [SerializeField]
        GameObject _emptyFrame = null;

        public ReactiveProperty<CastsRow> CastsRow = null;
        readonly ReactiveProperty<CastGraphData> _castGraphDataProperty = new ReactiveProperty<CastGraphData>();
        public readonly ReactiveProperty<ListType> ListTypeProperty = new ReactiveProperty<ListType>();

        // イベントIDを固定で取る
        public static int eventID = 2;

        /// <summary>
        /// The values double as indices into _typeToggles and _typeParents. Graph shows bars in
        /// data order, Ranking sorts by money, Contribution lists the user's casts and Compensation
        /// lists the reward tiers.
        /// </summary>
        public enum ListType
        {
            Graph = 0,
            Ranking = 1,
            Contribution = 2,
            Compensation = 3
        }

        protected override void Start()
        {
            base.Start();
            _emptyFrame.SetActive(false);

            _typeToggles.ToObservable().Subscribe(toggle =>
            {
                // The toggle that is on is made non-interactable, so it can't be pressed again; it
                // becomes pressable once another toggle is switched on.
                toggle.interactable = !toggle.isOn;
                // Skip(1) drops the current isOn value that the observable sends on subscribe, so
                // only real changes are handled.
                toggle.OnValueChangedAsObservable().Skip(1).Subscribe(isOn =>
                {
                    toggle.interactable = !isOn;
                    if (!isOn)
                    {
                        // A toggle that turns off resets its animator to Normal, so it doesn't
                        // keep the highlighted look.
                        toggle.animator.ResetTrigger("Highlighted");
                        toggle.animator.SetTrigger("Normal");
                    }
                    else
                    {
                        var type = (ListType)_typeToggles.IndexOf(toggle);
                        // Selecting the type already shown plays no sound and does not rebuild.
                        if (ListTypeProperty.Value != type)
                        {
                            Manager.SoundManager.PlaySE("Select");
                            ListTypeProperty.SetValueAndForceNotify(type);
                        }
                    }
                });
            });

            _castGraphDataProperty.Subscribe(castGraphData=>
            {
                // New data re-sends the current type, so the visible list is rebuilt with it.
                ListTypeProperty.SetValueAndForceNotify(ListTypeProperty.Value);
            });

            // The filter keeps the initial, empty data from building rows before the API answers.
            ListTypeProperty.Where(_ => _castGraphDataProperty.Value.IsEmpty() == false).Subscribe(type =>
            {
                RectTransform typeParent = null;
                var typeIntValue = (int)type;
                _typeParents.ToObservable().Subscribe(parent =>
                {
                    // Every parent is cleared, including the one about to be refilled, so rows
                    // never pile up across rebuilds.
                    parent.RemoveChildrens();
                    if (_typeParents.IndexOf(parent) == typeIntValue)
                    {
                        typeParent = parent;
                        parent.gameObject.SetActive(true);
                    }
                    else
                    {
                        parent.gameObject.SetActive(false);
                    }
                });

                switch (type)
                {
                    case ListType.Graph:
                        // Casts whose row is not Enable are skipped. Each row also gets max_total,
                        // so its bar can be scaled against it.
                        _castGraphDataProperty.Value.castGraphes.ForEach(graphData =>
                        {
                            var castsRow = Casts.GetRow(graphData.cast_id);
                            if (castsRow.Enable)
                            {
                                UI.ContentChildren<CastGraphListRow>.Create(row =>
                                    {
                                        row.CastGraphDataProperty.SetValueAndForceNotify(graphData);
                                        row._maxTotal.SetValueAndForceNotify(_castGraphDataProperty.Value.max_total);
                                        row.SetParent(typeParent);
                                    });
                            }
                        });
                        break;
                    case ListType.Ranking:
                        // A copy is sorted, so castGraphes keeps its order for the Graph view.
                        // Comparing y to x puts the most money first, for example 500, 300, 100.
                        var sortedGraphDataList = new List<CastGraphData.GraphData>(_castGraphDataProperty.Value.castGraphes);
                        sortedGraphDataList.Sort((x, y) => y.money.CompareTo(x.money));
                        sortedGraphDataList.ForEach(sortGraphData =>
                        {
                            var castsRow = Casts.GetRow(sortGraphData.cast_id);
                            if (castsRow.Enable)
                            {
                                UI.ContentChildren<CastGraphRankingRow>.Create(row =>
                                    {
                                        row.CastGraphRankingDataProperty.SetValueAndForceNotify(sortGraphData);
                                        SetScrollContents(row, typeParent);
                                    });
                            }
                        });
                        break;
                    case ListType.Contribution:
                        // Entries that are empty, or whose cast is disabled, are left out.
                        _castGraphDataProperty.Value.userCasts.ForEach(userGraphData =>
                        {
                            var castsRow = Casts.GetRow(userGraphData.cast_id);
                            if (userGraphData.IsEmpty() == false && castsRow.Enable)
                            {
                                UI.ContentChildren<CastGraphUserRow>.Create(row =>
                                    {
                                        row.CastGraphUserDataProperty.SetValueAndForceNotify(userGraphData);
                                        SetScrollContents(row, typeParent);
                                    });
                            }
                        });
                        break;
                    case ListType.Compensation:
                        _castGraphDataProperty.Value.ranks.ForEach(rankData =>
                        {
                            UI.ContentChildren<CastGraphCompensationRow>.Create(row =>
                            {
                                // A tier's position is its index plus one, so the first entry
                                // becomes rank 1 and gets the gold style.
                                row._ranking.SetValueAndForceNotify(_castGraphDataProperty.Value.ranks.IndexOf(rankData) + 1);
                                row.CastGraphRankDataProperty.SetValueAndForceNotify(rankData);
                                row.SetParent(typeParent);
                            });
                            
                        });
                        // After the tiers, one more row with ranking 9 becomes the footer showing
                        // the delivery day.
                        UI.ContentChildren<CastGraphCompensationRow>.Create(row => {
                            row._ranking.SetValueAndForceNotify(9);
                            row._distribution_day.SetValueAndForceNotify(_castGraphDataProperty.Value.distribution_day);
                            row.SetParent(typeParent);
                        });
                        break;
                }
            });

            // イベント情報を取る
            Manager.ApiManager.GetSalesEventDataAsObservable(eventID).Subscribe(castGraphData => {
                // When the event data is empty, the empty frame replaces the description and the
                // title falls back to a generic label. That data is never stored, so no list is
                // built.
                _emptyFrame.SetActive(castGraphData.IsEmpty());
                _txtDiscription.gameObject.SetActive(!_emptyFrame.activeSelf);

                if (_emptyFrame.activeSelf)
                {
                    _txtTitle.text = "イベント";
                }
                else
                {
                    _txtTitle.text = castGraphData.title;
                    _txtDiscription.text = castGraphData.DurationDateTimeString();
                    // The data is stored last, after the title and duration are set; storing it
                    // triggers the rebuild through the subscription above.
                    _castGraphDataProperty.SetValueAndForceNotify(castGraphData);
                }
            });
        }
    }
}
