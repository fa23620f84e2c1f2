/*
 * The talk with the nominated cast: her greeting and her gauges, then the order menu (the order's
 * money is paid and sent to the customer ranking, its points go to the sales gauge; an order the
 * player cannot pay for shows the menu again), then the present menu (the present is given to
 * her, its love goes to the love gauge), then her level up and its next chapter when the gauges
 * allow, and the end.
 */
using System;
using UnityEngine;
using UniRx;
using Utage;
using Network.IO;
using JALRERA.Manager;
using JALRERA.UI;
using static JALRERA.Hostesses.Talk.CabaretClubTalkScene;

namespace JALRERA.Hostesses.Talk
{
    public class UtageTalkMainGame : UguiView
    {
        [SerializeField] AdvEngine _engine;
        [SerializeField] HeartGauge _heartGauge;
        [SerializeField] UtageTalkEndGame _endGame;

        public void OpenStartGreetings()
        {
            Open();
            var castData = Casts.CurrentData();
            _heartGauge.CastDataProperty.SetValueAndForceNotify(castData);
            ScenarioAsObservable(_engine, castData.CastID + "_Greeting")
                .SelectMany(_ => _heartGauge.GaugeUpdateAsObservable())
                .SelectMany(_ => OrderAsObservable(castData))
                .SelectMany(_ => PresentAsObservable(castData))
                .SelectMany(_ => LevelUpAsObservable(castData))
                .Subscribe(_ =>
                {
                    Close();
                    _endGame.ShowFinish();
                });
        }

        IObservable<Unit> OrderAsObservable(CastData castData)
        {
            // The order is published before the list's close completes; closed with no order, the
            // talk goes on.
            return Observable.Create<Unit>(observer =>
                CabaretOrderList.ShowContentsAsObservable().Subscribe(list =>
                    list.OnCloseComplete += () => PayAsObservable(castData, list.SelectedOrder.Value).LastOrDefault().Subscribe(observer)));
        }

        /// <summary> 注文の支払い。マニーが足りなければ注文をやり直す </summary>
        IObservable<Unit> PayAsObservable(CastData castData, OrdersRow order)
        {
            if (order == null)
            {
                return Observable.ReturnUnit();
            }
            if (DataManager.SaveData.Money < order.Money)
            {
                Dialog.OpenAsObservable(Dialog.Style.MoneyEmpty).Subscribe();
                return OrderAsObservable(castData);
            }
            DataManager.SaveData.Money -= order.Money;
            return ApiManager.SendRankingDataAsObservable(castData.CastID, order.Money)
                .Concat(_heartGauge.GetGaugeValuesAsObservable(order.Point));
        }

        IObservable<Unit> PresentAsObservable(CastData castData)
        {
            return Observable.Create<Unit>(observer =>
                CabaretPresentList.ShowContentsAsObservable().Subscribe(list =>
                {
                    list.CastsRow.Value = Casts.GetRow(castData.CastID);
                    list.ShopListType.SetValueAndForceNotify(ShopList.ShopType.Present);
                    var given = false;
                    list.SelectedPresent.Where(present => present != null).First().Subscribe(present =>
                    {
                        given = true;
                        present.Give(castData);
                        list.Close(() => _heartGauge.GetGaugeValuesAsObservable(-1, present.Love).Subscribe(observer));
                    });
                    // Closed with no present given: the talk goes on.
                    list.OnCloseComplete += () =>
                    {
                        if (given) return;
                        observer.OnNext(Unit.Default);
                        observer.OnCompleted();
                    };
                }));
        }

        IObservable<Unit> LevelUpAsObservable(CastData castData)
        {
            if (!castData.CanLevelUP())
            {
                return DataManager.SaveAsObservable(MultiIoOptionTarget.Firebase).LastOrDefault();
            }
            var chapter = castData.ScenarioLevelsRow().Chapter;
            castData.LevelUp();
            AnalyticsManager.CharacterLevelUp(castData.CastName(), castData.ScenarioLevel);
            _heartGauge.CastDataProperty.SetValueAndForceNotify(castData);
            var next = castData.ScenarioLevelsRow().Chapter;
            var story = next != chapter ? ScenarioAsObservable(_engine, ChapterLabel(castData.CastID, next)) : Observable.ReturnUnit();
            return story.SelectMany(_ => LevelUpAsObservable(castData));
        }
    }
}
