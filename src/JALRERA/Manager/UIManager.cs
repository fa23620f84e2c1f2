/*
 * Holds the scene-wide UI references (event system, cameras, canvases, overlay panels) on a
 * singleton component, and static members reach them through that instance. Dialogs, action sheets
 * and web view panels are parented under their canvases and kept in lists, where the last item is
 * the topmost. A pickup mode highlights one element with a hand arrow, either by cloning it over a
 * panel or by disabling every other button, and ResetPickupUI undoes it. Scene loads and unloads
 * run as UniRx observables wrapped in black fades, with input off and the transition layer shown
 * while they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALRERA.Hostesses;
using JALRERA.UI;
using JALRERA.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace JALRERA.Manager
{
    /// <summary>
    /// Static members read serialized fields through the singleton instance, so a UIManager must
    /// already exist in a loaded scene before any of them is called.
    /// </summary>
    public class UIManager : SingletonMonoBehaviour<UIManager>
    {
        #region members
        [SerializeField]
        Header _header;

        //Default
        [SerializeField, Header("Default -------------------")]
        EventSystem _eventSystem;
        [SerializeField]
        Camera _defaultCamera;
        [SerializeField]
        Camera _perticleCamera;
        [SerializeField]
        Canvas _defaultCanvas;
        [SerializeField]
        RectTransform _pickupPanel;
        [SerializeField]
        RectTransform _imgHandArrow;

        //System UI
        [SerializeField, Header("SystemUI --------------------")]
        Canvas _systemUICanvas;

        //Dialog
        [SerializeField, Header("Dialog --------------------")]
        List<Dialog> _dialogContainer;

        //ActionSheet
        [SerializeField, Header("ActionSheet --------------------")]
        GameObject _actionSheetPrefab;
        [SerializeField]
        List<ActionSheet> _actionSheetContainer;

        //WebView
        [SerializeField, Header("WebView -------------------")]
        RectTransform _webViewCanvas;
        [SerializeField]
        GameObject _webViewPanelPrefab;
        [SerializeField]
        List<WebViewPanel> _panelContainer;

        //Transition
        [SerializeField, Header("Transitions ---------------")]
        RectTransform _transitionParent;
        [SerializeField]
        Image _blackFadePanel;
        /// <summary>
        /// FadeAnimationAsObservable divides the remaining time by this value to get alpha, so it
        /// must stay above zero.
        /// </summary>
        const float FadeDuration = 0.25f; //フェードにかかる時間

        //Advertisements
        public GameObject SampleFotterAD;

        #endregion memebers

        #region static accessor
        public static Header Header { get { return instance._header; } }

        //Pickupにて使用するボタンのリスト
        static List<Button> enabledButtons = new List<Button>();

        //Default
        public static bool EventSystemEnable { get { return instance._eventSystem.enabled; } set { instance._eventSystem.enabled = value; } }
        public static Canvas DefaultCanvas { get { return instance._defaultCanvas; } }
        public static RectTransform DefaultRectTransform { get { return instance._defaultCanvas.GetComponent<RectTransform>(); } }
        public static Camera DefaultCamera { get { return instance._defaultCamera; } }
        public static Camera PerticleCamera { get { return instance._perticleCamera; } }

        /// <summary>
        /// PickUp MonoBehaviour
        /// </summary>
        public static T PickupUI<T>(T target, bool onBlack = true, bool isEnable = true, bool isTop = true) where T : MonoBehaviour
        {
            // The panel is switched on here and switched off again in the non-clone branch, so it
            // stays visible only when onBlack is true.
            instance._pickupPanel.gameObject.SetActive(true);

            // With onBlack a clone is highlighted and the caller's original stays in place;
            // otherwise the original itself is highlighted and returned.
            var pickup = onBlack ? UnityEngine.Object.Instantiate<T>(target) : target;
            var btnPickup = pickup.GetComponent<Button>();

            var instanceRect = pickup.GetComponent<RectTransform>();
            if (onBlack)
            {
                instance._pickupPanel.gameObject.SetActive(true);
                instanceRect.SetParent(instance._pickupPanel);
                instanceRect.localScale = Vector3.one;
                instanceRect.pivot = Vector2.one * 0.5f;
                // The clone copies the original's size, and with a centred pivot and the copied
                // position below it sits over the original.
                instanceRect.sizeDelta = target.GetComponent<RectTransform>().sizeDelta;

                var position = target.transform.position;
                // The Z value comes from the hand arrow, so the clone sits on the same depth plane
                // as the arrow drawn with it.
                position.z = UIManager.instance._imgHandArrow.transform.position.z;
                pickup.transform.position = position;

                //インスタンスにレイヤーを変更
                pickup.gameObject.ChangeLayer("Pickup");

                //タッチ禁止
                if (!isEnable && btnPickup != null)
                {
                    // Only the clone's Button is disabled, and the original is left untouched.
                    btnPickup.enabled = false;
                }
            }
            else
            {
                instance._pickupPanel.gameObject.SetActive(false);

                // Records every Button that is enabled right now so ResetPickupUI can re-enable
                // exactly those. Each call replaces the list, so a reset restores only the buttons
                // from the latest call.
                enabledButtons = UnityEngine.Object.FindObjectsOfType<Button>().ToList().FindAll(button => button.enabled == true);
                enabledButtons.ForEach(button =>
                {
                    if (btnPickup != null)
                    {
                        // Only the target's own Button stays clickable. If the target has no
                        // Button, every recorded button is disabled.
                        button.enabled = button == btnPickup;
                    }
                    else
                    {
                        button.enabled = false;
                    }
                });
            }

            instance._imgHandArrow.gameObject.SetActive(true);
            instance._imgHandArrow.transform.position = pickup.transform.position;

            // The arrow is first centred on the target and then shifted in its parent's local
            // space.
            var handposition = UIManager.instance._imgHandArrow.transform.localPosition;

            //位置調整
            instance._imgHandArrow.transform.localScale = new Vector3(1, isTop ? 1 : -1, 1);
            // The shift is half the target height plus half the arrow height, so the two edges
            // touch. For example, a 100-tall target and a 40-tall arrow move the arrow 70 units
            // up, or 70 down with a flipped arrow when isTop is false.
            handposition.y += instanceRect.rect.height / 2 * (isTop ? 1 : -1);
            handposition.y += instance._imgHandArrow.rect.height / 2 * (isTop ? 1 : -1);
            // Z is zeroed locally so the arrow lies flat on its parent's plane.
            handposition.z = 0;

            UIManager.instance._imgHandArrow.transform.localPosition = handposition;

            return pickup;
        }

        /// <summary>
        /// Undoes either pickup mode, and does nothing harmful when no pickup is active. It hides
        /// the arrow, re-enables the recorded buttons, and empties and hides the panel.
        /// </summary>
        public static void ResetPickupUI()
        {
            UIManager.instance._imgHandArrow.gameObject.SetActive(false);

            if (enabledButtons.Count > 0)
            {
                enabledButtons.ForEach(button =>
                {
                    // Buttons destroyed since the pickup compare equal to null under Unity's
                    // overloaded equality, so they are skipped.
                    if (button != null)
                    {
                        button.enabled = true;
                    }
                });
                enabledButtons.Clear();
            }

            if (instance._pickupPanel.gameObject.activeSelf)
            {
                // Destroys the clones so the next pickup starts with an empty panel.
                instance._pickupPanel.RemoveChildrens();
                instance._pickupPanel.gameObject.SetActive(false);
            }
        }

        //Dialog
        public static bool IsDialogShown { get { return instance._dialogContainer.Count > 0; } }

        /// <summary>
        /// The dialog must not be null. Zeroing sizeDelta and anchoredPosition makes a
        /// stretch-anchored dialog fill the system canvas.
        /// </summary>
        public static void ShowDialog(Dialog dialog = null)
        {
            dialog.SetParent(UIManager.instance._systemUICanvas.transform);
            dialog.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            dialog.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            // Used as a stack: the newest dialog is the one LastDialog returns.
            UIManager.instance._dialogContainer.Add(dialog);
        }

        /// <summary>
        /// With an argument, closes that one dialog. With none, it closes the topmost dialog
        /// repeatedly, newest first, until the list is empty.
        /// </summary>
        public static void DismissDialog(Dialog dialog = null)
        {
            if (dialog != null)
            {
                UIManager.instance._dialogContainer.Remove(dialog);
                // The dialog is removed from the list before it is destroyed, so IsDialogShown
                // eventually turns false and the null-argument loop ends.
                UnityEngine.Object.DestroyObject(dialog.gameObject);
            }
            else
            {
                while (IsDialogShown)
                {
                    DismissDialog(LastDialog());
                }
            }
        }

        public static Dialog LastDialog()
        {
            if (IsDialogShown)
            {
                return UIManager.instance._dialogContainer.Last();
            }

            return null;
        }

        //ActionSheet
        public static bool IsActionSheetShown { get { return instance._actionSheetContainer.Count > 0; } }

        public static GameObject ActionSheetPrefab { get { return instance._actionSheetPrefab; } }

        /// <summary>
        /// Unlike ShowDialog, this keeps the prefab's anchoredPosition, which the sheet's slide
        /// animation starts from.
        /// </summary>
        public static void ShowActionSheet(ActionSheet actionSheet = null)
        {
            actionSheet.SetParent(UIManager.instance._systemUICanvas.transform);
            actionSheet.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            UIManager.instance._actionSheetContainer.Add(actionSheet);
        }

        /// <summary>
        /// ActionSheet calls this from OnDismissComplete once its slide-out has finished.
        /// </summary>
        public static void DismissActionSheet(ActionSheet actionSheet)
        {
            UIManager.instance._actionSheetContainer.Remove(actionSheet);
            UnityEngine.Object.DestroyObject(actionSheet.gameObject);
        }

        public static ActionSheet LastActionSheet()
        {
            if (IsActionSheetShown)
            {
                return UIManager.instance._actionSheetContainer.Last();
            }

            return null;
        }

        // FadeControl Area
        static Color FadePanelColor
        {
            get
            {
                return UIManager.Instance._blackFadePanel.color;
            }
            set
            {
                UIManager.Instance._blackFadePanel.color = value;
            }
        }

        // SceneControl Area
        static int LoadedSceneCount { get { return SceneManager.sceneCount; } }

        /// <summary>
        /// The setter looks the scene up by name, and that scene must already be loaded for
        /// SetActiveScene to accept it.
        /// </summary>
        public static string CurrentSceneName
        {
            get
            {
                return LoadedSceneCount > 0 ? SceneManager.GetActiveScene().name : null;
            }

            set
            {
                SceneManager.SetActiveScene(SceneManager.GetSceneByName(value));
            }
        }

        /// <summary>
        /// A write-only switch. True turns input off and shows the transition layer that holds the
        /// fade panel; false reverses both. The fade-and-scene sequences below set it true when
        /// they start and false when they end.
        /// </summary>
        static bool FadeScreenProtect
        {
            set
            {
                UIManager.EventSystemEnable = !value;
                UIManager.Instance._transitionParent.gameObject.SetActive(value);
            }
        }

        //WebView
        public static GameObject WebViewPanelPrefab { get { return instance._webViewPanelPrefab; } }

        public static bool IsWebViewShown { get { return instance._panelContainer.Count > 0; } }

        public static void ShowWebView(WebViewPanel panel = null)
        {
            panel.SetParent(UIManager.instance._webViewCanvas);
            panel.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            UIManager.instance._panelContainer.Add(panel);
        }

        public static void DismissWebView(WebViewPanel panel)
        {
            UIManager.instance._panelContainer.Remove(panel);
            UnityEngine.Object.DestroyObject(panel.gameObject);
        }

        public static WebViewPanel LastWebView()
        {
            if (IsWebViewShown)
            {
                return UIManager.instance._panelContainer.Last();
            }

            return null;
        }
        #endregion static accessor

        #region webview update
        /// <summary>
        /// When the loading URL contains the checked host text after its first character, the URL
        /// is opened in the system browser and the web view stops loading it.
        /// </summary>
        void OnLoadBegine(UniWebView webView, string loadingUrl)
        {
            if (loadingUrl.IndexOf("d.amoad.com") > 0)
            {
                Application.OpenURL(loadingUrl);
                webView.Stop();
            }
        }

        #endregion webview update

        #region static methods
        /// <summary>
        /// Looking up a name that matches no loaded scene gives an invalid Scene whose isLoaded is
        /// false, so this returns false.
        /// </summary>
        public static bool IsLoadedScene(string sceneName)
        {
            return SceneManager.GetSceneByName(sceneName).isLoaded;
        }

        /// <summary>
        /// A cold observable: each subscription sets the starting colour and counts FadeDuration
        /// down by frame time. With isOutAnimate true, alpha rises from 0 to 1 (fading to black);
        /// otherwise it falls from 1 to 0. For example, 0.1 s into a 0.25 s fade-out, duration is
        /// 0.15 and alpha is 1 - 0.6 = 0.4.
        /// </summary>
        public static IObservable<Unit> FadeAnimationAsObservable(bool isOutAnimate)
        {
            return Observable.Create<Unit>(observer =>
            {
                var duration = FadeDuration;
                FadePanelColor = isOutAnimate ? Color.clear : Color.black;

                // Alphaのフェードアニメーション
                return Observable.EveryUpdate()
                         .TakeWhile(_ => 0.0F <= duration)
                         .Select(_ => FadePanelColor)
                         .Subscribe(
                    color =>
                    {
                        // On the last frame duration can drop below zero, pushing alpha slightly
                        // past its end value. The completion handler then snaps the panel to the
                        // exact final colour.
                        duration -= Time.deltaTime;
                        color.a = isOutAnimate ? 1.0F - (duration / FadeDuration) : duration / FadeDuration;
                        FadePanelColor = color;
                    },
                    () =>
                    {
                        FadePanelColor = isOutAnimate ? Color.black : Color.clear;
                        observer.OnNext(Unit.Default);
                        observer.OnCompleted();
                    }
                );
            });
        }

        /// <summary>
        /// Fades to black and holds for 0.5 s, then emits true so the subscriber can swap content
        /// behind the black screen. It then fades back and emits false once the screen is clear.
        /// Input stays blocked for the whole sequence.
        /// </summary>
        public static IObservable<bool> FadeInOutAnimationAsObservable()
        {
            return Observable.Create<bool>(observer =>
            {
                FadeScreenProtect = true;

                // ロード画面遷移
                return FadeAnimationAsObservable(true).Delay(TimeSpan.FromSeconds(0.5)).DoOnCompleted(() =>
                {
                    observer.OnNext(true);

                    // ロード完了後の描写
                    FadeAnimationAsObservable(false).DoOnCompleted(() =>
                    {
                        FadeScreenProtect = false;
                        observer.OnNext(false);
                        observer.OnCompleted();
                    }).Subscribe();
                }).Subscribe();
            });
        }

        /// <summary>
        /// In additive mode, a scene that is already loaded completes at once without a value.
        /// Otherwise the scene loads asynchronously and one Unit is emitted when it is done.
        /// </summary>
        public static IObservable<Unit> LoadSceneAsObservable(string sceneName, bool isAdding = true)
        {
            if (isAdding && IsLoadedScene(sceneName))
            {
                Debug.Log("Already Loaded: " + sceneName);
                return Observable.Empty<Unit>();
            }

            return Observable.Create<Unit>(observer =>
            {
                return SceneManager.LoadSceneAsync(sceneName, isAdding ? LoadSceneMode.Additive : LoadSceneMode.Single).AsAsyncOperationObservable().Subscribe(
                    operation =>
                    {
                        // Progress notifications from before the load finishes are ignored.
                        if (!operation.isDone)
                        {
                            return;
                        }

                        // The new additive scene is made active, so CurrentSceneName reports it
                        // afterwards.
                        if (isAdding)
                        {
                            SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
                        }

                        observer.OnNext(Unit.Default);
                        observer.OnCompleted();
                    });
            });
        }

        /// <summary>
        /// Unlike LoadSceneAsObservable, a scene that is already loaded returns a single Unit here,
        /// so callers get OnNext in both cases.
        /// </summary>
        public static IObservable<Unit> LoadSceneAnimateAsObservable(string sceneName, bool isAdding =true, float delay = 0)
        {
            if (isAdding && IsLoadedScene(sceneName))
            {
                Debug.Log("Already Loaded: " + sceneName);
                return Observable.ReturnUnit();
            }

            return Observable.Create<Unit>(observer =>
            {
                FadeScreenProtect = true;
                // Concat subscribes each part only after the previous one completes, so the load
                // starts only once the screen is black. Delay holds the load's completion for
                // delay seconds. LastOrDefault then merges the three parts into one completion.
                return FadeAnimationAsObservable(true).Concat(LoadSceneAsObservable(sceneName, isAdding).Delay(TimeSpan.FromSeconds(delay)))
                        .Concat(FadeAnimationAsObservable(false))
                        .LastOrDefault()
                        .DoOnError((exception) =>
                        {
                            // Input is restored on failure as well, or the event system would stay
                            // disabled.
                            FadeScreenProtect = false;
                            exception.DebugLog(string.Empty);
                            observer.OnError(exception);
                        })
                        .DoOnCompleted(() =>
                        {
                            FadeScreenProtect = false;
                            observer.OnNext(Unit.Default);
                            observer.OnCompleted();
                        })
                        .Subscribe();
            });
        }

        public static IObservable<Unit> UnloadSceneAnimateAsObservable(string sceneName = "", float delay = 0)
        {
            return Observable.Create<Unit>(observer =>
            {
                // An empty or null name unloads the active scene. The name is resolved when the
                // observable is subscribed to, not when it is built.
                var unloadScene = string.IsNullOrEmpty(sceneName) ? CurrentSceneName : sceneName;

                FadeScreenProtect = true;
                return FadeAnimationAsObservable(true).Concat(UnloadSceneAsObservable(unloadScene).Delay(TimeSpan.FromSeconds(delay)))
                        .Concat(FadeAnimationAsObservable(false))
                        .LastOrDefault().DoOnError((exception) => {
                            FadeScreenProtect = false;
                            exception.DebugLog(string.Empty);
                            observer.OnError(exception);
                        })
                        .DoOnCompleted(() => {
                            FadeScreenProtect = false;
                            observer.OnNext(Unit.Default);
                            observer.OnCompleted();
                        })
                        .Subscribe()
                        .AddTo(UIManager.instance);
            });
        }

        public static IObservable<Unit> UnloadSceneAsObservable(string sceneName)
        {
            // A scene that is not loaded completes at once without a value, so the animated unload
            // goes straight from the fade to black into the fade back.
            if (!IsLoadedScene(sceneName))
            {
                Debug.Log("Already Unloaded: " + sceneName);
                return Observable.Empty<Unit>();
            }

            return Observable.Create<Unit>(observer =>
            {
                return SceneManager.UnloadSceneAsync(sceneName).AsAsyncOperationObservable().Subscribe(
                    operation =>
                    {
                        if (!operation.isDone)
                        {
                            return;
                        }

                        // After the unload, the active scene is set again by name, but only if a
                        // scene with that name is still loaded.
                        if (SceneManager.sceneCount > 0)
                        {
                            var currentScene = SceneManager.GetSceneByName(CurrentSceneName);
                            if (currentScene.isLoaded)
                            {
                                SceneManager.SetActiveScene(currentScene);
                            }
                        }

                        observer.OnNext(Unit.Default);
                        observer.OnCompleted();
                    });
            });
        }

        // 暗転＆アセット解放＆シーン読み込み
        public static IObservable<Unit> CleanLoadSceneAsObservable(string sceneName)
        {
            // First replaces everything with the loading scene in single mode, then waits for
            // Resources.UnloadUnusedAssets. When that completes, it forces garbage collection and
            // loads the target scene, passing that load's result straight to the subscriber.
            return Observable.Create<Unit>(observer =>
            {
                return LoadSceneAnimateAsObservable(SceneName.Loadings, false).SelectMany(_ => Resources.UnloadUnusedAssets().AsObservable().LastOrDefault()).DoOnError(exception =>
                {
                    exception.DebugLog(string.Empty);
                    observer.OnError(exception);
                }).DoOnCompleted(() =>
                {
                    // Collect, wait for finalizers, collect again: objects released by finalizers
                    // during the first pass are reclaimed by the second.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();

                    // ゲーム初期状態シーンの読み込み
                    LoadSceneAnimateAsObservable(sceneName, false).Subscribe(observer);
                }).Subscribe();
            });
        }

        // ゲーム状態の初期化
        public static IObservable<Unit> RollbackInitializeScene()
        {
            // Clears the pickup state, header, footer, every child of the default canvas and all
            // dialogs before the reload.
            ResetPickupUI();
            UIManager.Header.gameObject.SetActive(false);
            ShowFooterArea(false);

            DefaultRectTransform.RemoveChildrens();

            EventSystemEnable = false;

            DismissDialog();

            // Input stays off until the initialize scene emits, so it is re-enabled only after a
            // successful load.
            return CleanLoadSceneAsObservable(SceneName.Initialize).Do(_ => EventSystemEnable = true);
        }
        #endregion static methods

        #region unity methods
        /// <summary>
        /// The transition layer starts hidden and appears only while FadeScreenProtect is true.
        /// </summary>
        void Start()
        {
            _transitionParent.gameObject.SetActive(false);
        }
        #endregion unity methods

        public static void ShowFooterArea(bool isShow = true)
        {
            UIManager.instance.SampleFotterAD.gameObject.SetActive(isShow);
        }
    }
}
