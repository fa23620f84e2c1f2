/*
 * The title (scene Initialize), where the game starts and where the reset dialogs send the player
 * back. Start takes the player to Home, where the boot signs in; once signed in and past the
 * server's first check (which takes a player the server already knows for a restored one), the
 * user check tells the server whether this is a new or a restored player. Device change opens the
 * restore panel; restoring names the user who takes over the data, so the player is signed in first.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Network.Firebase;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    public class InitializeScene : BaseScene
    {
        [SerializeField] Button _btnStart;
        [SerializeField] Button _btnDeviceChange;

        void Start()
        {
            _btnStart.OnClickAsObservable().First().Subscribe(_ =>
            {
                SoundManager.PlaySE("OK");
                UIManager.CleanLoadSceneAsObservable(SceneName.Home)
                    .Do(__ => UIManager.CurrentSceneName = SceneName.Home)
                    .SelectMany(__ => Observable.EveryUpdate().Where(___ => FirebaseManager.Auth.IsLogined && AppSettings.Config.IsInitialized).First())
                    .SelectMany(__ => ApiManager.UserCheckAsObservable())
                    .Subscribe();
            });

            _btnDeviceChange.OnClickAsObservable().Subscribe(_ =>
            {
                SoundManager.PlaySE("OK");
                FirebaseManager.Auth.AuthStartAsObservable()
                    .SelectMany(__ => DeviceChangePanel.ShowContentsAsObservable())
                    .Subscribe();
            });
        }
    }
}
