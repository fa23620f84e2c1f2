/*
 * A back button that, on click, plays the cancel sound, switches the music to the home track and
 * runs the animated unload of the current scene without waiting on its result.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using JALRERA.Manager;

namespace JALRERA.UI
{
    [RequireComponent(typeof(Button))]
    public class BackCurrentScene : ContentChildren<BackCurrentScene>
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
                    UIManager.UnloadSceneAnimateAsObservable().Subscribe();
                });
        }
    }
}
