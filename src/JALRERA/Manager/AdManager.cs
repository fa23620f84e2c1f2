/*
 * Shows banner, interstitial and reward movie ads from Adfurikun or AppLovin, picking the network
 * per call by a weighted draw over ratios that arrive from the Firebase database. Start must run
 * first: it prepares both SDKs and stores the ratio that LotteryAdNetwork reads. The show methods
 * draw a network and, when its ad is not ready, redraw without it. They store the caller's
 * completion or reward callback in static fields, which the SDK callbacks in the Callback region
 * later fire, so only one pending interstitial close and one pending reward callback exist at a
 * time.
 */
using JALRERA.Manager.Analytics;
using Network.Firebase;
using UniRx;
using UnityEngine;
using JALRERA.Utility;
using static Network.Firebase.Database.AdNetworks;
using System.Collections.Generic;

namespace JALRERA.Manager
{
    public class AdManager : SingletonMonoBehaviour<AdManager>
    {
        public delegate void MovieAdDelegate(bool onReward);
        /// <summary>
        /// Pending reward callback shared by both movie methods: set before an ad plays, then
        /// passed the result and cleared by MovieRewardIsSucceed, so a new movie request replaces
        /// one that has not reported yet.
        /// </summary>
        public static MovieAdDelegate MovieAdReward;

        [Header("AD: Adfurikun")]
        [SerializeField]
        private AdfurikunUtility _adfurikunUtility = null;

        [Header("AD: AdfurikunMovie")]
        [SerializeField]
        private AdfurikunMovieRewardUtility _adfurikunMovie = null;

        [Header("AD: AdfurikunMovieInterstitial")]
        [SerializeField]
        private AdfurikunMovieInterstitialUtility _adfurikunMovieInterstitial = null;
        /// <summary>
        /// Written only by the subscription in Start; every Lottery draw reads it, so a draw needs
        /// a value to have arrived.
        /// </summary>
        private static DistributionRatio _adNetDistRatio;
        /// <summary>
        /// Counts ShowInterstitialAd calls; because it starts at 1, the 5th, 10th and 15th calls
        /// are the ones that reach the draw.
        /// </summary>
        private static int _interstitialAdCallCounter = 1;

        /// <summary>
        /// Completing this subject runs the caller's onComplete. Both interstitial close callbacks
        /// complete it, and a new interstitial request disposes it first, dropping a callback that
        /// has not fired.
        /// </summary>
        private static Subject<Unit> _onCloseIntersAd = null;

        #region 静的プロパティ

        public static AdfurikunUtility ADF {
            get { return Instance._adfurikunUtility; }
        }

        public static AdfurikunMovieRewardUtility ADFMovie {
            get { return Instance._adfurikunMovie; }
        }

        public static AdfurikunMovieInterstitialUtility ADFMovieInterstitial {
            get { return Instance._adfurikunMovieInterstitial; }
        }

        /// <summary>
        /// True only after IsOverCastScenarioLevel(10), once the review reward is given and with no
        /// in-app purchase, so purchasers never qualify.
        /// </summary>
        public static bool CanShowInterstialAd {
            get {
                bool isCompleted = DataManager.SaveData.IsOverCastScenarioLevel(10);
                bool isAlreadyReviewed = AppSettings.Config.IsReviewRewarded;
                bool isPurchased = AppSettings.Config.IsInAppPurchased;

                return isCompleted && isAlreadyReviewed && !isPurchased;
            }
        }

        public static bool CanShowInterstialMovieAd {
            get {
                bool isCompleted = DataManager.SaveData.IsOverCastScenarioLevel(10);
                // Unlike CanShowInterstialAd, purchase and review state play no part; the save
                // data's own movie check decides.
                bool playableMovie = DataManager.SaveData.CanMovieInterstital();

                return isCompleted && playableMovie;
            }
        }
        #endregion

        /// <summary>
        /// Instance initialized function
        /// </summary>
        private void Start() {
            // Starts with the Adfurikun banner at index 0 hidden; ShowBannerAD shows it later.
            ADF.hideBannerAd(0);

            // Hands this GameObject to the movie utilities so their status reports reach
            // MovieRewardCallback and MovieInterstitialCallback below.
            ADFMovie.setMovieRewardSrcObject(gameObject);
            ADFMovieInterstitial.setMovieInterstitialSrcObject(gameObject);

            // AppLovin SDKをセットアップ（動画広告リワード、インタースティシャル広告、バナー広告）
            AppLovin.SetSdkKey(Settings.AppLovinSdkKey); // for iOS and Android
            AppLovin.InitializeSdk();
            // Preloads both AppLovin formats now, so the readiness checks in the show methods can
            // pass on the first request.
            AppLovin.LoadRewardedInterstitial();
            AppLovin.PreloadInterstitial();
            // Registers this object by name for AppLovin events, which arrive in
            // onAppLovinEventReceived.
            AppLovin.SetUnityAdListener(name);

            // Each new ratio from the database replaces the previous one.
            FirebaseManager.Database.AdNetworks.OnValueChangedAdStyleData.Subscribe(distRatio => {
                _adNetDistRatio = distRatio;
            });
        }

        private static AdNetwork LotteryAdNetwork(AdStyle adStyle, List<AdNetwork> escapeAdNetworks = null)
        {
            // Passing the excluded networks keeps a fallback redraw from landing again on a
            // network already found not ready.
            return _adNetDistRatio.GetRatio(adStyle).Lottery(escapeAdNetworks);
        }

        #region バナー広告表示の基本設定とコールバックメソッド

        public static void ShowBannerAD(AdNetwork network = AdNetwork.Lottery, BannerPosition position = BannerPosition.Bottom, bool shown = true)
        {
            // Until the tutorial is complete, no banner of either network is shown or hidden.
            if (!TutorialManager.IsCompleted())
            {
                return;
            }

            // An explicit network skips the draw; only Lottery draws by the banner ratio.
            AdNetwork adNetwork = network == AdNetwork.Lottery ? LotteryAdNetwork(AdStyle.Banner) : network;
            switch (adNetwork)
            {
                case AdNetwork.Adfurikun:
                    // Showing one network's banner hides the other's, so at most one banner is
                    // visible; with shown false both are hidden, whichever is on screen.
                    if (shown)
                    {
                        AnalyticsManager.AdWatched();

                        ADF.showBannerAd(0);
                        AppLovin.HideAd();
                    }
                    else
                    {
                        ADF.hideBannerAd(0);
                        AppLovin.HideAd();
                    }
                    break;

                case AdNetwork.AppLovin:
                    if (shown)
                    {
                        ADF.hideBannerAd(0);

                        AnalyticsManager.AdWatched();

                        AppLovin.ShowAd(-10000, -50000);
                    }
                    else
                    {
                        ADF.hideBannerAd(0);
                        AppLovin.HideAd();
                    }
                    break;
            }
            Debug.LogFormat("ShowBannerAD: Network {0}", adNetwork);
        }

        #endregion

        #region インタースティシャル広告表示の基本設定とコールバックメソッド

        /// <summary>
        /// インタースティシャル広告を表示する
        /// </summary>
        /// <param name="network">広告ネットワーク</param>
        /// <param name="locationStr">配置ポイントの識別子</param>
        /// <param name="onComplete">広告表示後の処理</param>
        public static void ShowInterstitialAd(AdNetwork network = AdNetwork.Lottery, string locationStr = "Default", System.Action onComplete = null) {

            // Networks found not ready during this call; every redraw excludes them.
            List<AdNetwork> escapeAdNetworks = new List<AdNetwork>();
            AdNetwork adNetwork = network;
            while (true)
            {
                // Four of every five calls return here without an ad, running their onComplete at
                // once and leaving an earlier pending close callback in place. Example: counts 1 to
                // 4 skip, 5 shows, 6 to 9 skip, 10 shows.
                if (_interstitialAdCallCounter % 5 != 0)
                {
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                    break;
                }

                // A pending close callback from an earlier request is discarded when this call
                // goes on to the draw.
                if (_onCloseIntersAd != null)
                {
                    _onCloseIntersAd.Dispose();
                    _onCloseIntersAd = null;
                }

                // An explicit network is used as given. After an AppLovin fallback adNetwork is
                // Lottery, so the next pass draws without AppLovin even when the caller named it.
                adNetwork = adNetwork == AdNetwork.Lottery ? LotteryAdNetwork(AdStyle.Interstitial, escapeAdNetworks) : network;

                switch (adNetwork)
                {
                    case AdNetwork.Adfurikun:
                        AnalyticsManager.AdWatched();
                        ADF.showIntersAd(instance.gameObject);

                        if (onComplete != null)
                        {
                            _onCloseIntersAd = new Subject<Unit>();
                            // onComplete runs when the subject completes, which
                            // AdfurikunIntersAdClose does when the ad closes.
                            _onCloseIntersAd.DoOnCompleted(onComplete).Subscribe();
                        }
                        break;

                    case AdNetwork.AppLovin:
                        // アプラビの広告設定がされてない場合、Adfurikun広告へ
                        if (!AppLovin.HasPreloadedInterstitial())
                        {
                            // Requests a new preload for a later call, then redraws without
                            // AppLovin. If the draw yields neither network, no case matches and no
                            // ad shows.
                            AppLovin.PreloadInterstitial();
                            escapeAdNetworks.Add(AdNetwork.AppLovin);
                            adNetwork = AdNetwork.Lottery;
                            continue;
                        }

                        AnalyticsManager.AdWatched();
                        AppLovin.ShowInterstitial(locationStr);

                        if (onComplete != null)
                        {
                            _onCloseIntersAd = new Subject<Unit>();
                            // Completed by the HIDDENINTER event in onAppLovinEventReceived.
                            _onCloseIntersAd.DoOnCompleted(onComplete).Subscribe();
                        }
                        break;
                }
                break;
            }

            // Logs only on calls that reached the draw; the counter advances on every call,
            // whether or not an ad was shown.
            if (_interstitialAdCallCounter % 5 == 0)
            {
                Debug.LogFormat("ShowInterstitialAd: Network {0}", adNetwork);
            }
            _interstitialAdCallCounter++;
        }

        public static void ShowIntersAd(AdNetwork network, string locationStr, System.Action onComplete)
        {

            // Same draw and fallback loop as ShowInterstitialAd but without the every-fifth-call
            // gate, so every call tries to show an ad.
            List<AdNetwork> escapeAdNetworks = new List<AdNetwork>();
            AdNetwork adNetwork = network;
            while(true)
            {
                if (_onCloseIntersAd != null)
                {
                    _onCloseIntersAd.Dispose();
                    _onCloseIntersAd = null;
                }

                adNetwork = adNetwork == AdNetwork.Lottery ? LotteryAdNetwork(AdStyle.Interstitial, escapeAdNetworks) : network;

                switch (adNetwork)
                {
                    case AdNetwork.Adfurikun:
                        AnalyticsManager.AdWatched();
                        ADF.showIntersAd(instance.gameObject);

                        if (onComplete != null)
                        {
                            _onCloseIntersAd = new Subject<Unit>();
                            _onCloseIntersAd.DoOnCompleted(onComplete).Subscribe();
                        }
                        break;

                    case AdNetwork.AppLovin:
                        // アプラビの広告設定がされてない場合、Adfurikun広告へ
                        if (!AppLovin.HasPreloadedInterstitial())
                        {
                            AppLovin.PreloadInterstitial();
                            escapeAdNetworks.Add(AdNetwork.AppLovin);
                            adNetwork = AdNetwork.Lottery;

                            continue;
                        }

                        AnalyticsManager.AdWatched();
                        AppLovin.ShowInterstitial(locationStr);

                        if (onComplete != null)
                        {
                            _onCloseIntersAd = new Subject<Unit>();
                            _onCloseIntersAd.DoOnCompleted(onComplete).Subscribe();
                        }
                        break;


                }
                // インタースティシャル広告がなければ、一度とおす予定
                if (_onCloseIntersAd == null){
                    // The subject is null here when no network matched or onComplete was null. In
                    // the first case onComplete runs at once instead of waiting for a close event.
                    Debug.Log("Not Lottery Ad Network");
                    if (onComplete != null)
                    {
                        onComplete.Invoke();
                    }
                }
                break;
            }
        }

        #endregion

        #region 動画広告リワード/動画広告インタースティシャル表示の基本設定とコールバックメソッド
        public static void ShomMovieAd(AdNetwork network = AdNetwork.Lottery, string locationStr = null, MovieAdDelegate onReward = null)
        {
            AdNetwork adNetwork = network;
            // In the editor no ad plays: the network is drawn only for the log, and onReward gets
            // true at once.
            if (Application.isEditor)
            {
                adNetwork = network == AdNetwork.Lottery ? LotteryAdNetwork(AdStyle.RewardMovie) : network;
                Debug.LogFormat("ShomMovieAd: Network {0}", adNetwork);
                if (onReward != null)
                {
                    onReward(true);
                }
                return;
            }
            // On device, a network whose reward ad is not ready is excluded and the draw repeats.
            // AppLovin is also asked to load one for a later call, while Adfurikun is only
            // checked.
            List<AdNetwork> escapeAdNetworks = new List<AdNetwork>();
            while (true)
            {
                adNetwork = adNetwork == AdNetwork.Lottery ? LotteryAdNetwork(AdStyle.RewardMovie, escapeAdNetworks) : network;
                // Stored before the ad plays so the SDK callback can deliver the result through
                // MovieRewardIsSucceed.
                MovieAdReward = onReward;
                switch (adNetwork)
                {
                    case AdNetwork.Adfurikun:
                        if (!ADFMovie.isPreparedMovieReward())
                        {
                            escapeAdNetworks.Add(AdNetwork.Adfurikun);
                            adNetwork = AdNetwork.Lottery;
                            continue;
                        }

                        AnalyticsManager.AdWatched();
                        ADFMovie.playMovieReward();
                        break;

                    case AdNetwork.AppLovin:
                        if (!AppLovin.IsIncentInterstitialReady())
                        {
                            AppLovin.LoadRewardedInterstitial();
                            escapeAdNetworks.Add(AdNetwork.AppLovin);
                            adNetwork = AdNetwork.Lottery;
                            continue;
                        }
                        AnalyticsManager.AdWatched();
                        AppLovin.ShowRewardedInterstitial();
                        break;

                    // Any other draw result plays nothing and reports false at once.
                    default:
                        if (MovieAdReward != null)
                        {
                            MovieAdReward(false);
                        }
                        break;
                }
                break;
            }

            Debug.LogFormat("ShomMovieAd: Network {0}", adNetwork);

        }

        /// <summary>
        /// 動画広告インタースティシャル表示
        /// </summary>
        /// <param name="network">広告ネットワーク</param>
        /// <param name="onReward">広告表示後の処理</param>
        public static void ShowMovieInterstitialAd(AdNetwork network = AdNetwork.Lottery, MovieAdDelegate onReward = null)
        {
            AdNetwork adNetwork = network;
            if (Application.isEditor)
            {
                adNetwork = network == AdNetwork.Lottery ? LotteryAdNetwork(AdStyle.InterstitialMovie) : network;
                Debug.LogFormat("ShowMovieInterstitialAd: Network {0}", adNetwork);
                if (onReward != null)
                {
                    onReward(true);
                }
                return;
            }
            // Only Adfurikun can play here; a draw of AppLovin falls to default and reports false
            // at once, without a redraw.
            List<AdNetwork> escapeAdNetworks = new List<AdNetwork>();
            MovieAdReward = onReward;
            while (true)
            {
                adNetwork = adNetwork == AdNetwork.Lottery ? LotteryAdNetwork(AdStyle.InterstitialMovie, escapeAdNetworks) : network;

                switch (adNetwork)
                {
                    case AdNetwork.Adfurikun:
                        if (!ADFMovieInterstitial.isPreparedMovieInterstitial())
                        {
                            escapeAdNetworks.Add(AdNetwork.Adfurikun);
                            adNetwork = AdNetwork.Lottery;
                            continue;
                        }

                        AnalyticsManager.AdWatched();
                        ADFMovieInterstitial.playMovieInterstitial();
                        break;

                    // AppLovinではインタースティシャルではなくリワード動画のみの実装の為、
                    // インタースティシャル動画広告表示でAppLovinが当選した場合は、何もせずfalseをコールバックで返す
                    default:
                        if (MovieAdReward != null)
                        {
                            MovieAdReward(false);
                        }
                        break;
                }
                break;
            }

            Debug.LogFormat("ShowMovieInterstitialAd: Network {0}", adNetwork);
        }

        #endregion

        #region Callback

        private static void MovieRewardIsSucceed(bool isSucceed)
        {
            // Every movie result ends here, with the screen set back to portrait.
            Screen.orientation = ScreenOrientation.Portrait;

            // 動画広告リワード/動画広告インタースティシャル表示時のコールバック実行
            if (MovieAdReward != null)
            {
                MovieAdReward(isSucceed);
            }

            // 静的メソッドの代理呼び出し先を初期化
            MovieAdReward = null;
        }

        private void AdfurikunIntersAdClose()
        {
            // Completing the subject fires the onComplete attached by the interstitial methods;
            // with no pending request nothing happens.
            if (_onCloseIntersAd != null)
            {
                _onCloseIntersAd.OnNext(Unit.Default);
                _onCloseIntersAd.OnCompleted();
            }
        }

        private void MovieRewardCallback(System.Collections.ArrayList vars)
        {
            // The status is read from the first element of vars, and the cast assumes that layout.
            AdfurikunMovieRewardUtility.ADF_MovieStatus status = (AdfurikunMovieRewardUtility.ADF_MovieStatus)vars[0];
            Debug.Log("ADF_MovieStatus: " + status.ToString("G"));
            // Statuses not listed here are only logged and leave the reward callback pending.
            switch (status)
            {
                // 広告の再生に成功した場合。報酬付与をして下さい。
                case AdfurikunMovieRewardUtility.ADF_MovieStatus.FinishedPlaying:
                    MovieRewardIsSucceed(true);
                    break;

                // 広告の再生に失敗した場合。
                case AdfurikunMovieRewardUtility.ADF_MovieStatus.FailedPlaying:

                // 動画が準備できていない場合。当確定でこのステータスで返る場合もあります。
                case AdfurikunMovieRewardUtility.ADF_MovieStatus.NotPrepared:
                    MovieRewardIsSucceed(false);
                    break;
            }
        }

        private void MovieInterstitialCallback(System.Collections.ArrayList vars)
        {
            AdfurikunMovieInterstitialUtility.ADF_MovieStatus status = (AdfurikunMovieInterstitialUtility.ADF_MovieStatus)vars[0];
            Debug.Log("ADF_MovieStatus: " + status.ToString("G"));
            switch (status)
            {
                case AdfurikunMovieInterstitialUtility.ADF_MovieStatus.FinishedPlaying:
                    MovieRewardIsSucceed(true);
                    break;

                // アドクロースされた場合
                case AdfurikunMovieInterstitialUtility.ADF_MovieStatus.AdClose:
                    // AdClose reports false after one second. If FinishedPlaying already delivered
                    // true, MovieAdReward is null by then and the late false is dropped.
                    Observable.TimerWithSeconds(1f)
                        .DoOnCompleted(() => MovieRewardIsSucceed(false))
                        .Subscribe();
                    break;

                // 当確定なのに動画が準備できていない等の場合
                case AdfurikunMovieInterstitialUtility.ADF_MovieStatus.NotPrepared:

                // 広告の再生に失敗した場合。
                case AdfurikunMovieInterstitialUtility.ADF_MovieStatus.FailedPlaying:
                    MovieRewardIsSucceed(false);
                    break;
            }
        }

        private void onAppLovinEventReceived(string ev) {
            Debug.Log("Applovin: " + ev);
            // Events are matched by name; names not listed are only logged.
            switch (ev)
            {
                case "LOADREWARDEDFAILED":
                    // A failed reward load is retried after 30 seconds; AddTo(this) cancels the
                    // timer if this component is destroyed first.
                    Observable.Timer(System.TimeSpan.FromSeconds(30))
                        .DoOnCompleted(() => AppLovin.LoadRewardedInterstitial())
                        .Subscribe().AddTo(this);
                    break;
                case "LOADBANNERFAILED":
                    // A failed AppLovin banner falls back to the Adfurikun banner, which also
                    // hides AppLovin's.
                    ShowBannerAD(AdNetwork.Adfurikun);
                    break;
                // true
                case "REWARDAPPROVED":
                    MovieRewardIsSucceed(true);
                    break;
                // false
                case "REWARDREJECTED":

                // false
                case "REWARDTIMEOUT":
                    MovieRewardIsSucceed(false);
                    break;

                // Not Call Back
                // Observableだと呼ばなくてもいいが、エディタで検証する時にデリゲートにしているから、呼ばないと検証出来ない
                case "HIDDENREWARDED":
                    // After a reward ad closes, the next one is loaded a second later so a later
                    // ShomMovieAd finds it ready; the result itself comes from the three reward
                    // events above.
                    Observable.TimerWithSeconds(1f)
                        .DoOnCompleted(() => AppLovin.LoadRewardedInterstitial())
                        .Subscribe();
                    break;

                // Call Back
                case "HIDDENINTER":
                    // Closing an AppLovin interstitial completes the pending subject, running the
                    // onComplete stored when the ad was shown.
                    if (_onCloseIntersAd != null)
                    {
                        _onCloseIntersAd.OnNext(Unit.Default);
                        _onCloseIntersAd.OnCompleted();
                    }
                    break;
            }
        }

        #endregion

        public static class Settings {
            public const string AppLovinSdkKey = "YOUR_APPLOVIN_SDK_KEY";
        }
    }
}
