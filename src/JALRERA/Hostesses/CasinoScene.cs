/*
 * Runs the slot-entry screen. OnStart wires the back button, the grade toggles and the rate
 * buttons, then starts a message sequence that slides in the grade-and-rate panel and may unlock
 * the senior grade or higher rates. ShowMessageAsObservable is the hub: each message key either
 * shows one line of casino dialogue, swaps to the error layout and back, or chains more messages
 * after an unlock. The list index of the active toggle is used as the Slot.Grade value, and each
 * rate button's list index as the Slot.Rate value, so both lists must be ordered to match. A rate
 * click checks whether play may start, then either loads the slot scene with the chosen setting or
 * shows an error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    /// <summary>
    /// カジノシーン.
    /// </summary>
    public class CasinoScene : UI.BaseScene
    {
        /// <summary>
        /// 選択されていれば上級.
        /// </summary>
        private bool _isSelectedSenior { get { return _toggleGrade.FindIndex(toggle => toggle.isOn) == 1; } }

        /// <summary>
        /// 背景静止画要素.
        /// </summary>
        [SerializeField]
        private RawImage _imgMessagePanel;

        /// <summary>
        /// メッセージウィンドウ.
        /// </summary>
        [SerializeField]
        private MessageWindow _messageWindow;

        /// <summary>
        /// レベル&レートコンテキストルートオブジェクト.
        /// </summary>
        [SerializeField]
        private RectTransform _rateContents;

        /// <summary>
        /// グレードトグル.
        /// </summary>
        [SerializeField]
        private List<Toggle> _toggleGrade;

        /// <summary>
        /// グレードに必要な回転数.
        /// </summary>
        [SerializeField]
        private List<Text> _textGradeNumber;

        /// <summary>
        /// 投資額ボタン.
        /// </summary>
        [SerializeField]
        private List<Button> _rateButtons;

        /// <summary>
        /// 戻るボタン.
        /// </summary>
        [SerializeField]
        private Button _btnBack;

        /// <summary>
        /// 初期化.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            Manager.SoundManager.PlayBGM("Casino");
            Manager.AnalyticsManager.ContentScreen("スロット入店", "CasinoScene");

            // This runs on the first visit only, and the entered flag is set before the tutorial
            // checks. If the slot tutorial starts, OnStart returns here, so none of the button,
            // toggle or message wiring below is set up on that pass.
            if (!Manager.DataManager.SaveData.IsSlotEntred)
            {
                Manager.DataManager.SaveData.IsSlotEntred = true;
                // エデンに入ったフラグを立てて初回時のみ.
                if (JALRERA.Manager.TutorialManager.IsSlotTutorialStart())
                {
                    return;
                }

                if (!JALRERA.Manager.TutorialManager.IsCabaretMenuStart())
                {
                    // スロットシーンの最後のチュートリアルが終わってるのでセットする.
                    JALRERA.Manager.TutorialManager.SubIndex = JALRERA.Manager.TutorialSubIndex.Complete;
                }
            }
           
            // 戻る.
            _btnBack.OnClickAsObservable().Subscribe(_ =>
            {
                JALRERA.Manager.SoundManager.PlaySE("Cancel");
                // There are two exits. If the Home scene is not loaded, it is loaded cleanly and
                // marked as current before its BGM plays. Otherwise the current scene is unloaded
                // with an animation and only the BGM is switched back.
                if (!Manager.UIManager.IsLoadedScene(SceneName.Home))
                {
                    // Null→Homeの場合.
                    Manager.UIManager.CleanLoadSceneAsObservable(SceneName.Home)
                        .DoOnCompleted(() =>
                        {
                            Manager.UIManager.CurrentSceneName = SceneName.Home;
                        })
                        .DoOnCompleted(() =>
                        {
                            Manager.SoundManager.PlayBGM("Home");
                        })
                        .Subscribe();
                }
                else
                {
                    Manager.UIManager.UnloadSceneAnimateAsObservable("")
                        .DoOnCompleted(() =>
                        {
                            Manager.SoundManager.PlayBGM("Home");
                        })
                        .Subscribe();
                }
            });

            // レベル&レートコンテキストルートオブジェクト.
            _rateContents.gameObject.SetActive(false);

            // The senior toggle at index 1 stays hidden until the senior grade is released;
            // ShowMessageAsObservable shows it when it unlocks that grade.
            if (!Slot.State.IsReleaseGrade(Slot.Grade.Senior))
            {
                _toggleGrade[1].gameObject.SetActive(false);
            }
            // Only the index 0 count is filled in, from today's remaining rotation count in the
            // save data. The label at index 1 starts hidden and is only toggled by the grade
            // toggle handlers below.
            _textGradeNumber[0].text = Manager.DataManager.SaveData.SlotTodayRemainingRotateCount(Utility.DateTimes.TodayShortString).Numbers();
            _textGradeNumber[1].gameObject.SetActive(false);

            // スロットグレード変化監視.
            _toggleGrade.ToObservable().Subscribe(toggle =>
            {
                // エラーメッセージ行うので初回チェックはスキップ.
                toggle.OnValueChangedAsObservable().Skip(1).Subscribe(isOn =>
                {
                    // A toggle that is on becomes non-interactive, so tapping it again cannot
                    // switch it off. It regains interactivity once it turns off.
                    toggle.interactable = !isOn;
                    if (isOn)
                    {
                        // _isSelectedSenior compares the active toggle's index with 1, so turning
                        // on index 1 logs the senior tab and shows the Senior message.
                        Manager.AnalyticsManager.SelectContent("タブ", _isSelectedSenior ? "上級" : "初級");
                        Manager.SoundManager.PlaySE("Select");
                        ShowMessageAsObservable(_isSelectedSenior ? "Senior" : "Beginner").Subscribe();
                    }
                    // Each grade's count label is visible only while its toggle is on, matched by
                    // list position.
                    _textGradeNumber[_toggleGrade.IndexOf(toggle)].gameObject.SetActive(isOn);
                });
            });

            // 解放されておらず解放もできないレートのボタンを無効にする.
            _rateButtons.ToObservable().Subscribe(button =>
            {
                // The button's list position is cast to Slot.Rate; for example, the button at
                // index 2 becomes rate value 2.
                Slot.Rate rate = (Slot.Rate)_rateButtons.IndexOf(button);
                // A button is greyed out only when its rate is neither released nor releasable. A
                // releasable rate stays clickable because the message sequence may release it.
                if (!Slot.State.IsReleaseRate(rate) && !Slot.State.CanReleaseRate(rate))
                {
                    button.interactable = false;
                    button.GetComponentsInChildren<Graphic>().ToList().ForEach(g => g.color = Color.gray);
                }
            });

            // Merges the click streams of all rate buttons into one stream that emits the clicked
            // button.
            _rateButtons.ToObservable().SelectMany(button => button.OnClickAsObservable().Select(_ => button)).Subscribe(button =>
            {
                Slot.Rate rate = (Slot.Rate)_rateButtons.IndexOf(button);
                Manager.AnalyticsManager.SelectContent("ボタン", " レート" + rate.ToString("G"));
                // The grade is the index of the active toggle, with index 1 being the senior
                // grade.
                Slot.Grade grade = (Slot.Grade)_toggleGrade.FindIndex(toggle => toggle.isOn);
                // Any result other than None blocks the start and leads to an error message.
                Slot.PlayErrorState result = Slot.State.CheckStartSlot(grade, rate);
                if (result == Slot.PlayErrorState.None)
                {
                    Manager.UIManager.CleanLoadSceneAsObservable(SceneName.Slot)
                        .DoOnSubscribe(() =>
                        {
                            Manager.SoundManager.PlaySE("OK");
                        })
                        .DoOnCompleted(() =>
                        {
                            // Once the slot scene has finished loading, its SlotMachineSetting is
                            // force-notified with the chosen grade and rate. Subscribers in that
                            // scene therefore fire even if an equal setting was already held.
                            UnityEngine.Object.FindObjectOfType<SlotScene>().SlotMachineSetting.SetValueAndForceNotify(new Slot.Setting(grade, rate));
                        })
                        .Subscribe();
                }
                else
                {
                    // EnoughMoney shows the Empty message, and every other error shows
                    // BeginnerFinish.
                    ShowMessageAsObservable(result == (Slot.PlayErrorState.EnoughMoney) ? "Empty" : "BeginnerFinish")
                       .DoOnSubscribe(() =>
                       {
                           Manager.SoundManager.PlaySE("Cancel");
                       })
                       .Subscribe();
                }
            });

            // メッセージを開始.
            ShowMessageAsObservable("Default").Subscribe()
                .AddTo(this);
        }

        /// <summary>
        /// エラーメッセージの際の画面の入れ替え.
        /// </summary>
        private void AnimationErrorMessage(bool isShown)
        {
            // Switches to the error layout: it enables the backdrop image, hides the rate panel
            // and moves the message window up. Passing false reverses all three.
            _imgMessagePanel.enabled = isShown;
            _rateContents.gameObject.SetActive(!isShown);
            AnimationMessageWindow(!isShown);
        }

        /// <summary>
        /// メッセージウィンドウの移動アニメーション.
        /// </summary>
        /// <param name="isUnder">画面の下の位置なら.</param>
        private void AnimationMessageWindow(bool isUnder)
        {
            // Both targets use local x -517; y is -355 when under and -60 otherwise. The move runs
            // linearly over 0.4 s.
            iTween.MoveTo(_messageWindow.gameObject, iTween.Hash("position", new Vector3(-517, isUnder ? -355 : -60), "easetype", iTween.EaseType.linear, "time", 0.4f, "islocal", true));
        }

        /// <summary>
        /// Slides the grade-and-rate panel between local x -1000 and x -255, starting after 0.25 s
        /// and running for 0.5 s. The start position is snapped first, so the tween always runs
        /// from the opposite end. The panel is activated in both directions, so hiding leaves it
        /// active at x -1000.
        /// </summary>
        private void AnimationGradeAndRate(bool isShown)
        {
            var defaultPos = new Vector3(-1000, 300, 0);
            var animationPos = new Vector3(-255, 300, 0);

            _rateContents.gameObject.SetActive(true);
            _rateContents.localPosition = isShown ? defaultPos : animationPos;
            iTween.MoveTo(_rateContents.gameObject, iTween.Hash("position", isShown ? animationPos : defaultPos, "easetype", iTween.EaseType.linear, "delay", 0.25f, "time", 0.5f, "islocal", true));
        }

        private IObservable<Unit> MessageAsObservable(string value)
        {
            // Looks up the row for the given key in the Casino message table and hands it to the
            // message window.
            return _messageWindow.ShowAsObservable(CharacterMessage.GetRow("Casino", value));
        }

        private IObservable<Unit> ShowMessageAsObservable(string value)
        {
            switch (value)
            {
                case "Empty":
                case "BeginnerFinish":
                    // The error layout switches when this method is called, not on subscription,
                    // because the call runs before the observable is returned.
                    AnimationErrorMessage(true);
                    // After the error message and a 0.4 s delay, the normal layout returns, every
                    // rate button's scale is reset to one, and the message for the selected grade
                    // follows.
                    return MessageAsObservable(value)
                        .Delay(TimeSpan.FromSeconds(0.4))
                        .DoOnCompleted(() =>
                        {
                            AnimationErrorMessage(false);
                            _rateButtons.ForEach(button => button.transform.localScale = Vector3.one);
                        })
                        .Concat(ShowMessageAsObservable(_isSelectedSenior ? "Senior" : "Beginner"));
                case "Senior":
                case "Beginner":
                    return MessageAsObservable(value);
                default:
                    return MessageAsObservable(value)
                        .SelectMany(unit =>
                        {
                            // Only Default slides in the rate panel and moves the message window
                            // down. Release messages pass through this same branch without
                            // repeating that step.
                            if (value == "Default")
                            {
                                AnimationGradeAndRate(true);
                                AnimationMessageWindow(true);
                            }
                            // Unlocks are checked in order: senior grade, then the 1000 rate, then
                            // the 10000 rate. Each hit unlocks one item and shows its release
                            // message. That message goes through this default branch again, which
                            // re-runs the checks before any Beginner message.
                            if (Slot.State.CanReleaseGrade(Slot.Grade.Senior))
                            {
                                Slot.State.ReleasedGrade(Slot.Grade.Senior);
                                _toggleGrade[1].gameObject.SetActive(true);
                                return ShowMessageAsObservable("ReleaseSenior").Delay(TimeSpan.FromSeconds(0.4));
                            }
                            if (Slot.State.CanReleaseRate(Slot.Rate._1000))
                            {
                                Slot.State.ReleasedRate(Slot.Rate._1000);
                                return ShowMessageAsObservable("Release1000").Delay(TimeSpan.FromSeconds(0.4));
                            }
                            if (Slot.State.CanReleaseRate(Slot.Rate._10000))
                            {
                                Slot.State.ReleasedRate(Slot.Rate._10000);
                                return ShowMessageAsObservable("Release10000").Delay(TimeSpan.FromSeconds(0.4));
                            }
                            // When nothing is unlocked, the sequence ends on the Beginner message
                            // whatever grade is selected.
                            return ShowMessageAsObservable("Beginner");
                        });
            }
        }
    }
}
