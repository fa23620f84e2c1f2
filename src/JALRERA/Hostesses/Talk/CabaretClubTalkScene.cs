/*
 * The root of the cabaret club talk scene. The talk runs with the nominated cast, or, in
 * reflection mode, replays a chapter of a cast's story (OpenChapterReflection sets which before the
 * scene is loaded). The talk is loaded over Home and unloads it; Home unloads the talk once it is
 * loaded again.
 */
using System;
using UniRx;
using Utage;
using JALRERA.Manager;
using JALRERA.Utility;

namespace JALRERA.Hostesses.Talk
{
    public class CabaretClubTalkScene : UI.BaseScene
    {
        public static bool IsReflectionMode { get; private set; }
        public static string ReflectionCastID { get; private set; }
        public static int ReflectionChapter { get; private set; }
        public static bool IsReflectionLastOnly { get; private set; }
        public static bool IsReflectionPremium { get; private set; }

        /// <summary> 章の再生 (回想) を指定する。シーンは呼び出し側が読み込む </summary>
        public static void OpenChapterReflection(string castId, int chapter, bool lastOnly = false, bool premium = false)
        {
            IsReflectionMode = true;
            ReflectionCastID = castId;
            ReflectionChapter = chapter;
            IsReflectionLastOnly = lastOnly;
            IsReflectionPremium = premium;
        }

        public static void CloseReflection()
        {
            IsReflectionMode = false;
        }

        /// <summary> シナリオのラベル: キャストと章 (と最後だけ、プレミアム) </summary>
        public static string ChapterLabel(string castId, int chapter, bool lastOnly = false, bool premium = false)
        {
            return string.Format("{0}_Chapter{1}{2}{3}", castId, chapter, lastOnly ? "_Last" : string.Empty, premium ? "_Premium" : string.Empty);
        }

        /// <summary> シナリオを再生し、終わったら通知する </summary>
        public static IObservable<Unit> ScenarioAsObservable(AdvEngine engine, string label)
        {
            return Observable.Create<Unit>(observer =>
            {
                engine.JumpScenario(label);
                return Observable.EveryUpdate()
                    .Where(_ => engine.IsEndScenario)
                    .First()
                    .Subscribe(_ =>
                    {
                        observer.OnNext(Unit.Default);
                        observer.OnCompleted();
                    });
            });
        }

        protected override void OnStart()
        {
            base.OnStart();
            UIManager.UnloadSceneAsObservable(SceneName.Home).Subscribe();
        }
    }
}
