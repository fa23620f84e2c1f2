/*
 * A replay of a chapter (reflection mode): the chapter's scenario plays, then the player goes back
 * to Home.
 */
using UnityEngine;
using UniRx;
using Utage;
using JALRERA.Manager;
using JALRERA.Utility;
using static JALRERA.Hostesses.Talk.CabaretClubTalkScene;

namespace JALRERA.Hostesses.Talk
{
    public class UtageTalkReflection : UguiView
    {
        [SerializeField] AdvEngine _engine;

        public void OpenReflections()
        {
            Open();
            ScenarioAsObservable(_engine, ChapterLabel(ReflectionCastID, ReflectionChapter, IsReflectionLastOnly, IsReflectionPremium))
                .Subscribe(_ =>
                {
                    CloseReflection();
                    Close();
                    SoundManager.PlayBGM("Home", 0.9f);
                    UIManager.LoadSceneAnimateAsObservable(SceneName.Home).Subscribe();
                });
        }
    }
}
