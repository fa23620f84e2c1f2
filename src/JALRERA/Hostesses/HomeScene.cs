/*
 * The Home menu (scene Home). After the boot it runs the daily bonus, then shows the banners, and
 * receives the presents in the player's present box, at the start and as they arrive. Each
 * screen that nothing else opens has its button here; the club button spends a club ticket (or a
 * ticket item when none is left) and loads the talk. Home unloads a talk scene left under it and
 * turns the default camera and canvas back on, which the story replays turn off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Firebase.Database;
using Network.Firebase;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using JALRERA.Hostesses.Talk;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    public class HomeScene : BaseScene
    {
        [SerializeField] RectTransform _rectBannerParent;
        [SerializeField] RectTransform _rectEventBannerParent;
        [SerializeField] Button _btnDeviceChange;
        [SerializeField] Button _btnCustomerRanking;
        [SerializeField] Button _btnCredit;
        [SerializeField] Button _btnStaff;
        [SerializeField] Button _btnWork;
        [SerializeField] Button _btnItemBox;
        [SerializeField] Button _btnItemShop;
        [SerializeField] Button _btnShop;
        [SerializeField] Button _btnCabaretClub;
        [SerializeField] Button _btnCast;
        [SerializeField] Button _btnCastGraph;
        [SerializeField] Button _btnTicketRecovery;
        [SerializeField] Button _btnCasino;
        [SerializeField] Button _btnGacha;
        [SerializeField] DebugButton _debugButton;

        readonly HashSet<string> _receivedPresents = new HashSet<string>();

        protected override void OnStart()
        {
            base.OnStart();
            UIManager.UnloadSceneAsObservable(SceneName.CabaretClubTalk).Subscribe();
            UIManager.DefaultCamera.enabled = true;
            UIManager.DefaultCanvas.enabled = true;

            DailyBonusPanel.ShowAsObservable()
                .Subscribe(_ =>
                {
                    HomeBannerList.ShowContentsAsObservable(_rectBannerParent, Casts.CurrentData())
                        .Subscribe(list => { }, exception => exception.DebugLog("HomeBannerList"));
                    HomeBannerList.ShowEventContentsAsObservable(_rectEventBannerParent)
                        .Subscribe(list => { }, exception => exception.DebugLog("HomeBannerList"));
                })
                .AddTo(this);

            FirebaseManager.Database.PresentBox.DataProperty
                .Where(box => box != null)
                .Subscribe(ReceivePresents)
                .AddTo(this);
        }

        /// <summary>
        /// Adds the presents of the box to the save, saves, then deletes them from the box, and shows
        /// them in PresentDetail. One already received is passed over while its delete is on its way.
        /// </summary>
        void ReceivePresents(DataSnapshot box)
        {
            var received = box.Children.Where(present => _receivedPresents.Add(present.Key)).ToList();
            if (received.Count == 0) return;
            var presents = received.Select(present => JsonUtility.FromJson<PresentItems>(present.GetRawJsonValue())).ToList();
            presents.ForEach(present => present.Receive());
            DataManager.SaveAsObservable()
                .Concat(received.Select(present => FirebaseManager.Database.PresentBox.DeleteAsObservable(present.Key).AsUnitObservable()).ToArray())
                .Subscribe();
            PresentDetail.ShowContentsAsObservable().Subscribe(detail => detail.Presents.Value = presents);
        }

        void Start()
        {
            Open(_btnDeviceChange, () => DeviceChangePanel.ShowContentsAsObservable());
            Open(_btnCustomerRanking, () => CustomerRanking.ShowContentsAsObservable());
            Open(_btnCredit, () => CreditList.ShowContentsAsObservable());
            Open(_btnStaff, () => StaffList.ShowContentsAsObservable());
            Open(_btnWork, () => WorkList.ShowContentsAsObservable());
            Open(_btnItemBox, () => ItemBoxList.ShowContentsAsObservable());
            Open(_btnItemShop, () => ItemList.ShowContentsAsObservable());
            Open(_btnShop, () => ShopList.ShowContentsAsObservable().Do(list => list.CastsRow.Value = Casts.CurrentRow()));
            Open(_btnCast, () => CastList.ShowContentsAsObservable());
            Open(_btnCastGraph, () => UIManager.LoadSceneAnimateAsObservable(SceneName.CastGraph));
            Open(_btnCasino, () => UIManager.LoadSceneAnimateAsObservable(SceneName.Casino));
            Open(_btnGacha, () => UIManager.LoadSceneAnimateAsObservable(SceneName.Gacha));
            Open(_btnTicketRecovery, () => ItemDetail.ShowContentsAsObservable()
                .Do(detail => detail.ContentsUpdate(Items.GetRow(ItemID.TicketRecovery))));

            _btnCabaretClub.OnClickAsObservable().Subscribe(_ =>
            {
                SoundManager.PlaySE("OK");
                if (0 < DataManager.SaveData.CabaretClubTicket)
                {
                    DataManager.SaveData.CabaretClubTicket--;
                    LoadCabaretClubTalk();
                    return;
                }
                ItemDetail.ShowContentsAsObservable().Subscribe(detail =>
                {
                    detail.ContentsUpdate(Items.GetRow(ItemID.CabaretClubTicket));
                    detail.OnUseItemComplete += LoadCabaretClubTalk;
                });
            }).AddTo(this);
        }

        void Open<T>(Button button, Func<IObservable<T>> open)
        {
            button.OnClickAsObservable().Subscribe(_ =>
            {
                SoundManager.PlaySE("OK");
                open().Subscribe();
            }).AddTo(this);
        }

        static void LoadCabaretClubTalk()
        {
            CabaretClubTalkScene.CloseReflection();
            SoundManager.FadeOutBGM(0.9f);
            UIManager.LoadSceneAnimateAsObservable(SceneName.CabaretClubTalk).Subscribe();
        }
    }
}
