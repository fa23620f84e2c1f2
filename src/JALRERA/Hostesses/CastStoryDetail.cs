/*
 * Offers three ways to replay one chapter of a cast's story (the whole chapter, only the end, or
 * the premium version) and then switches to the talk scene. Each button logs the choice and passes
 * the cast, the chapter and two flags to CabaretClubTalkScene.OpenChapterReflection. It then calls
 * OpenChapter to load the scene. The CastStoryData struct carries the cast id and chapter, and
 * answers whether the chapter is released or has a premium version.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx;
using System;
using System.Linq;
using JALRERA.Hostesses.Talk;

namespace JALRERA.Hostesses
{
    public class CastStoryDetail : JALRERA.UI.TweenBaseObject<CastStoryDetail>
    {
        [SerializeField]
        Text _txtTitle = null;

        [SerializeField]
        Button _btnAllPlay = null;

        [SerializeField]
        Button _btnLastPlay = null;

        [SerializeField]
        Button _btnSpecialPlay = null;

        /// <summary>
        /// This is not created here: CastStoryRow hands over its own property. Start dereferences
        /// it, so it must be set before Start runs.
        /// </summary>
        public ReactiveProperty<CastStoryData> CastStoryData;

        protected override void Start()
        {
            base.Start();
            Manager.AnalyticsManager.ContentScreen("キャストシナリオ再生", "CastStoryDetail");
            _btnAllPlay.OnClickAsObservable().Subscribe(_ =>
            {
                Manager.AnalyticsManager.SelectContent("ボタン", "すべて再生");
                // The two flags are false/false for the whole chapter, true/false for only the end
                // and true/true for the premium version.
                CabaretClubTalkScene.OpenChapterReflection(CastStoryData.Value.CastID, CastStoryData.Value.Chapter, false, false);
                OpenChapter();
            });

            _btnLastPlay.OnClickAsObservable().Subscribe(_ =>
            {
                Manager.AnalyticsManager.SelectContent("ボタン", "最後だけ");
                CabaretClubTalkScene.OpenChapterReflection(CastStoryData.Value.CastID, CastStoryData.Value.Chapter, true, false);
                OpenChapter();
            });

            _btnSpecialPlay.OnClickAsObservable().Subscribe(_ =>
            {
                Manager.AnalyticsManager.SelectContent("ボタン", "プレミアム");
                CabaretClubTalkScene.OpenChapterReflection(CastStoryData.Value.CastID, CastStoryData.Value.Chapter, true, true);
                OpenChapter();
            });

            CastStoryData.Where(a => a.IsEmpty() == false).Subscribe(a =>
            {
                _txtTitle.text = string.Format("{0}章を再生します", a.Chapter);
                // The premium button is shown only while the chapter has a premium version and
                // this cast's premium release holds it, as the row's star.
                _btnSpecialPlay.gameObject.SetActive(a.IsPremiumReleased());
            }).AddTo(this);
        }

        /// <summary>
        /// Hides the default camera and canvas and fades the music out before the scene loads.
        /// </summary>
        void OpenChapter()
        {
            Manager.SoundManager.PlaySE("OK");
            Manager.UIManager.DefaultCamera.enabled = false;
            Manager.UIManager.DefaultCanvas.enabled = false;
            Manager.SoundManager.FadeOutBGM(0.9f);
            // Unused assets are unloaded first, and SelectMany subscribes to the scene load only
            // once the unload emits. The empty Subscribe is what sets the chain running.
            Resources.UnloadUnusedAssets().AsObservable().SelectMany(Manager.UIManager.LoadSceneAnimateAsObservable(Utility.SceneName.CabaretClubTalk))
                .Subscribe();
        }
    }

    public struct CastStoryData
    {
        public int Chapter;
        public string CastID;

        public CastStoryData(string castID, int chapter)
        {
            CastID = castID;
            Chapter = chapter;
        }

        /// <summary>
        /// A default struct has a null CastID, so it counts as empty.
        /// </summary>
        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(CastID);
        }

        public CastsRow CastsRow()
        {
            return Casts.GetRow(CastID);
        }

        public CastData CastData()
        {
            return Casts.GetData(CastID);
        }

        /// <summary>
        /// A chapter is released when it is below the chapter of the cast's current scenario level
        /// row. With a level chapter of 3, chapters 1 and 2 are released and 3 is not.
        /// </summary>
        public bool IsReleased()
        {
            return Chapter < CastData().ScenarioLevelsRow().Chapter;
        }

        /// <summary>
        /// True when any of the cast's still rows marked special belongs to this chapter.
        /// </summary>
        public bool IsPremium()
        {
            //特別編に存在するか
            return CastStills.Rows(CastID).FindAll(row => row.IsSpecial).Select(row => row.Chapter).Contains(Chapter);
        }

        /// <summary>
        /// The &amp;&amp; skips the CastData lookup when the chapter has no premium version.
        /// </summary>
        public bool IsPremiumReleased()
        {
            //条件を満たしているか
            return IsPremium() && CastData().IsPremiumReleased(Chapter);
        }
    }
}
