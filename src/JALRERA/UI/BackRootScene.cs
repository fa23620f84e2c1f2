/*
 * A back button that returns to the home scene: on click it plays the cancel sound and home music,
 * then either loads home and unloads the scene that was showing, or, if home is already loaded,
 * only unloads the current scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using JALRERA.Manager;
using JALRERA.Utility;

namespace JALRERA.UI
{
    [RequireComponent(typeof(Button))]
    public class BackRootScene : ContentChildren<BackRootScene>
    {
        private Button _button;

        protected override void Awake()
        {
            base.Awake();
            _button = GetComponent<Button>();
        }

        private void Start ()
        {
            _button.OnClickAsObservable()
                .Subscribe(_ => 
                {
                    SoundManager.PlaySE("Cancel");
                    SoundManager.PlayBGM("Home", 0.9f);
                    // Read before loading starts, so the unload targets the scene shown at click
                    // time.
                    var beforeSceneName = UIManager.CurrentSceneName;

                    if (!UIManager.IsLoadedScene(SceneName.Home))
                    {
                        // Concat starts the unload only after the load completes, and the current
                        // name becomes home only after both finish.
                        Observable.Concat(
                            UIManager.LoadSceneAnimateAsObservable(SceneName.Home),
                            UIManager.UnloadSceneAnimateAsObservable(beforeSceneName))
                            .DoOnCompleted(() => UIManager.CurrentSceneName = SceneName.Home)
                            .Subscribe();
                    }
                    else
                    {
                        UIManager.UnloadSceneAnimateAsObservable().Subscribe();
                    }
                });
        }
    }    
}
