/*
 * The club's tutorial talk: its scenario plays, then the talk itself starts.
 */
using UnityEngine;
using UniRx;
using Utage;
using static JALRERA.Hostesses.Talk.CabaretClubTalkScene;

namespace JALRERA.Hostesses.Talk
{
    public class UtageTalkIntroduction : UguiView
    {
        [SerializeField] AdvEngine _engine;
        [SerializeField] UtageTalkMainGame _talkMain;

        public void OpenTutorial()
        {
            Open();
            ScenarioAsObservable(_engine, "Tutorial").Subscribe(_ =>
            {
                Close();
                _talkMain.OpenStartGreetings();
            });
        }
    }
}
