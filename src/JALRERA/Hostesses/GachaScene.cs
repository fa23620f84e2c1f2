/*
 * Runs the gacha screen. OnStart may show an interstitial ad, wires the help, ticket-draw,
 * credit-draw and purchase buttons, and shows a greeting that can lead to a reward-video offer. A
 * draw goes through LotteryCharacterAsObservable, which picks a character and checks that the draw
 * can be paid for. It then chains the credit history report, a save and
 * GachaAnimationAsObservable. Each failure returns a dialog observable instead, so the button
 * handlers only subscribe to what comes back.
 */
using System;
using Spine.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using JALRERA.Manager;
using JALRERA.UI;
using Network.IO;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    /// <summary>
    /// ガチャシーン.
    /// </summary>
    public class GachaScene : UI.BaseScene
    {
        /// <summary>
        /// メッセージウィンドウ.
        /// </summary>
        [SerializeField]
        private MessageWindow _messageWindow;

        /// <summary>
        /// ソシャゲ情報ボタン.
        /// </summary>
        [SerializeField]
        private Button _btnInformation;

        /// <summary>
        /// ソシャゲ説明コンテンツ.
        /// </summary>
        [SerializeField]
        private TweenAnimeObject _infoContents;

        /// <summary>
        /// チケットでガチャするボタン.
        /// </summary>
        [SerializeField]
        private Button _btnGachaTicket;

        /// <summary>
        /// キュレジットでガチャするボタン.
        /// </summary>
        [SerializeField]
        private Button _btnGachaCredit;

        /// <summary>
        /// キュレジットの購入ボタン.
        /// </summary>
        [SerializeField]
        private Button _btnPurchase;

        //--------------------------------

        /// <summary>
        /// ガシャルーレ演出パネル.
        /// </summary>
        [Header("Gacha")]
        [SerializeField]
        private GameObject _gachaPanel;

        /// <summary>
        /// ガシャスクリーンスパインアニメーター.
        /// </summary>
        [SerializeField]
        private SkeletonGraphic _spineGachaScreen;

        /// <summary>
        /// ガシャ抽選のエラーメッセージ.スタッフの次の画面の移行は行わない.
        /// </summary>
        private const string GachaAllCharacterLevelMaxError = "全てのスタッフがレベルの上限に達しています！";

        /// <summary>
        /// ガシャチケット不足のエラーメッセージ.
        /// </summary>
        private const string GachaTicketsNotEnoughError = "<size=52>「ガチャチケット」が足りません</size>\n\n<size=46>「キュレジット」でもガチャできます\n「ガチャチケット」はスロットなどで\n入手することもできます！</size>";

        /// <summary>
        /// リワード動画の確認文.
        /// </summary>
        private const string GachaRewardVideoDetail = "動画広告を再生しますか？\n\n<color=#ffaa99><size=46>動画を再生していただけると\n「ガチャチケット ×5」\nプレゼントさせていただきます！</size></color>";

        /// <summary>
        /// 初期化.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            if (AdManager.CanShowInterstialAd)
            {
                AdManager.ShowInterstitialAd(AdNetwork.Lottery);
            }

            AnalyticsManager.ContentScreen("ガチャ画面", "GachaScene");

            // ガチャの説明を表示.
            _btnInformation.OnClickAsObservable().Subscribe(_ =>
            {
                AnalyticsManager.SelectContent("ボタン", "ガチャヘルプ");
                SoundManager.PlaySE("OK");

                _infoContents.Show();
            });

            // ガチャチケで抽選.
            _btnGachaTicket.OnClickAsObservable().Subscribe(_ =>
            {
                SoundManager.PlaySE("OK");

                LotteryCharacterAsObservable(false).Subscribe();
            });

            // キュレジットで抽選.
            _btnGachaCredit.OnClickAsObservable().Subscribe(_ =>
            {
                SoundManager.PlaySE("OK");

                LotteryCharacterAsObservable(true).Subscribe();
            });

            // キュレジットの購入.
            _btnPurchase.OnClickAsObservable().Subscribe(_ =>
            {
                AnalyticsManager.SelectContent("ボタン", "キュレジットショップ");
                SoundManager.PlaySE("OK");

                CreditList.ShowContentsAsObservable().Subscribe(list =>
                {
                    list.OnCloseComplete += () => { AnalyticsManager.ContentScreen("ガチャ画面", "GachaScene"); }; 
                });
            });

            // チュートリアル完了済みでリワード動画を受け取れる状態かつ
            // 指定のシナリオレベルを超えていればリワード動画を案内する.
            bool canTakeReward = TutorialManager.IsCompleted() && DataManager.SaveData.CanMovieReward() && DataManager.SaveData.IsOverCastScenarioLevel(3);
            // This is true only when a reward video was marked as watched and the last reward was
            // at most one hour ago.
            bool isWatchedMovie = AppSettings.Config.IsWatchedRewardMovie && (DateTime.Now - DataManager.SaveData.LastMovieReward.ToDate()).TotalHours <= 1;
            // The greeting is chosen in priority order: Adsense when a reward can be taken,
            // otherwise Adsensed, otherwise Default.
            _messageWindow.ShowAsObservable(CharacterMessage.GetRow("Gacha", canTakeReward ? "Adsense" : isWatchedMovie ? "Adsensed" : "Default"))
                .DoOnCompleted(() =>
                {
                    // The reward offer opens only after the greeting completes, and only when a
                    // reward can be taken.
                    if (!canTakeReward)
                    {
                        return;
                    }

                    // The watched flag is cleared before the offer and set again only after the
                    // tickets have been saved.
                    AppSettings.Config.IsWatchedRewardMovie = false;
                    Dialog.Open(DialogStyle.YesNo, GachaRewardVideoDetail, dialog =>
                    {
                        dialog.SetButtonYes(click: () =>
                        {
                            // The callback's flag tells whether the video earned a reward; false
                            // opens the reward-video error dialog.
                            AdManager.ShomMovieAd(AdNetwork.Lottery, null, reward =>
                            {
                                if (reward)
                                {
                                    AnalyticsManager.SelectContent("リワード広告", "ガチャチケ×5");
                                    // Five gacha tickets are added inside ProvideMovieReward's
                                    // callback and saved to Firebase. Only then does the present
                                    // detail show that same item and count.
                                    DataManager.SaveData.ProvideMovieReward(() =>
                                    {
                                        var futherItem = Items.GetRow(ItemID.GachaTicket);
                                        futherItem.Add(5);
                                        DataManager.SaveAsObservable(MultiIoOptionTarget.Firebase)
                                            .DoOnCompleted(() =>
                                            {
                                                AppSettings.Config.IsWatchedRewardMovie = true;
                                                PresentDetail.ShowContentsAsObservable().Subscribe(detail =>
                                                {
                                                    detail.Present.SetValueAndForceNotify(new PresentItems(futherItem, 5));
                                                });
                                            })
                                            .Subscribe();
                                    });
                                }
                                else
                                {
                                    Dialog.OpenAsObservable(Dialog.Style.RewardMovieError).Subscribe();
                                }
                            });
                        });
                    });
                })
                .Subscribe();
        }

        /// <summary>
        /// ガシャのアニメーションを再生.
        /// </summary>
        /// <param name="character">キャラクターのレコード</param>
        /// <returns></returns>
        private IObservable<Unit> GachaAnimationAsObservable(CharactersRow character)
        {
            // ガチャ演出のSEを再生.
            SoundManager.PlaySE("GachaIn");
            SoundManager.PlaySE("GachaStart", 0.75f);
            SoundManager.PlaySE("GachaJingle", 1.0f);
            SoundManager.FadeOutBGM(0.9f);

            // ガチャ演出用のパネルを表示し、アニメーションを開始.
            _gachaPanel.SetActive(true);
            // The subject turns the end of the Spine clip into an observable by completing from
            // the Complete handler. The clip on track 0 is named by GachaRareAnime and does not
            // loop.
            Subject<Unit> animateCompletion = new Subject<Unit>();
            _spineGachaScreen.AnimationState.SetAnimation(0, character.GachaRareAnime(), false)
                .Complete += (s, i, c) => { animateCompletion.OnCompleted(); };

            // アニメーション終了後、獲得したキャストを表示し、テロップを流す.
            return Observable.Concat
            (
                animateCompletion,
                StaffDetail.ShowContentsAsObservable().Do(detail =>
                {
                    // This runs only after the animation subject completes, because Concat
                    // subscribes to the detail view only then. The view is then filled with the
                    // drawn character.
                    detail.ContentsUpdate(character, true);
                }).AsUnitObservable()
            )
            .DoOnCompleted(() =>
            {
                // The BGM restarts and the panel hides only once the detail observable has also
                // completed.
                SoundManager.ReStartBGM();
                _gachaPanel.SetActive(false);
            });
        }

        /// <summary>
        /// 抽選して、結果を返す.
        /// </summary>
        /// <param name="isCredit">キュレジットで抽選なら.</param>
        /// <returns></returns>
        private IObservable<Unit> LotteryCharacterAsObservable(bool isCredit)
        {
            // 対象キャストがいなければ警告.
            CharactersRow lotteryCharacter = Characters.LotteryGet();
            // A null draw means no character can be drawn. A confirm dialog reports that every
            // staff member is at the level limit, and PlayGacha is never reached.
            if (lotteryCharacter == null)
            {
                return Dialog.OpenAsObservable(Dialog.Style.Confirm).Do(dialog =>
                {
                    dialog.SetTitle(GachaAllCharacterLevelMaxError);
                }).AsUnitObservable();
            }

            // ガチャ実行前のキュレジット所持数.
            int beforTollDia = DataManager.SaveData.Dia;

            // 抽選ができなければ警告.
            if (!DataManager.SaveData.PlayGacha(isCredit))
            {
                // The credit balance is read before PlayGacha, so SaveDiaHistoryAsObservable works
                // from the pre-draw amount. On failure, a credit draw shows the out-of-credit
                // dialog followed by the credit shop, and a ticket draw shows the ticket shortage
                // message.
                return isCredit
                    ? Dialog.OpenAsObservable(Dialog.Style.CreditEmpty).AsUnitObservable()
                    .Concat(CreditList.ShowContentsAsObservable().Do(list =>
                    {
                        list.OnCloseComplete += () => { AnalyticsManager.ContentScreen("ガチャ画面", "GachaScene"); };
                    }).AsUnitObservable())
                    : Dialog.OpenAsObservable(Dialog.Style.Confirm).Do(dialog =>
                    {
                        dialog.SetTitle(GachaTicketsNotEnoughError);
                    }).AsUnitObservable();
            }

            AnalyticsManager.SelectContent("ボタン", isCredit ? "キュレジットでガチャ" : "ガチャチケでガチャ");

            // ガチャを実行し、演出も再生する.
            lotteryCharacter.Get();
            // The steps run in order: the credit history report, the Firebase save, then the
            // animation. Each starts only after the previous one completes.
            return Observable.Concat
            (
                SaveDiaHistoryAsObservable(isCredit, beforTollDia).AsUnitObservable(),
                DataManager.SaveAsObservable(MultiIoOptionTarget.Firebase),
                GachaAnimationAsObservable(lotteryCharacter)
            );
        }

        /// <summary>
        /// Splits the fixed price of 3 into two negative amounts. With a balance of 3 or more,
        /// consume is -3 and present is 0. With a balance of 2, consume is -2 and present is -1.
        /// </summary>
        private static IObservable<JALRERA.Manager.ApiResponse> SaveDiaHistoryAsObservable(bool isCredit, int beforTollDia)
        {
            if (isCredit)
            {
                var title = "スタッフガチャ";
                var detail = "スタッフガチャで使用";
                const int PRICE = 3;

                int consume = 0;
                int present = 0;
                if (beforTollDia >= PRICE)
                {
                    consume = -PRICE;
                }
                else
                {
                    consume = -beforTollDia;
                    present = -(PRICE - beforTollDia);
                }
                return ApiManager.SaveDiaHistoryAsObservable(title, detail, consume, present);
            }
            else
            {
                // Ticket draws send no history, and this completes at once so the save can start.
                return Observable.Empty<ApiResponse>();
            }
        }
    }
}
