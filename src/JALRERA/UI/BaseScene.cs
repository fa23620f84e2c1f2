/*
 * Makes sure the persistent manager scene is loaded and the player is signed in before a scene
 * does its own work. A private subject signals loading progress, and OnStart runs once it
 * completes. With no SystemManager present, the persistent scene is loaded additively first.
 * Outside the Initialize scene a signed-out player (or one whose data is not loaded yet) then goes
 * through sign-in and a data chain that completes the subject, then shows the banner ad, the
 * footer and the header, so OnStart runs after the boot.
 */
using UnityEngine;
using UniRx;
using UnityEngine.SceneManagement;
using Network.Firebase;
using Network.Firebase.Auth;
using Network;
using JALRERA.Manager;

namespace JALRERA.UI
{
    public class BaseScene : MonoBehaviour 
    {
        [SerializeField]
        protected Canvas _mainCanvas = null;
        
        [SerializeField]
        protected Camera _mainCamera = null;

        private readonly Subject<Unit> _loadingSubject = new Subject<Unit>();

        public Canvas MainCanvas { get { return _mainCanvas; } }

        protected virtual void Awake()
        {
            // DoOnCompleted ignores the OnNext pulses, so OnStart runs only when OnCompleted is
            // called; AddTo ends the subscription with this object.
            _loadingSubject.DoOnCompleted(OnStart).Subscribe().AddTo(this);

            if(FindObjectOfType<SystemManager>() == null)
            {
                SceneManager.LoadSceneAsync(JALRERA.Utility.SceneName.DontDestroyOnLoad, LoadSceneMode.Additive)
                            .AsObservable().DoOnCompleted(StartLoading).Subscribe();
            }
            else
            {
                StartLoading();
            }
        }

        void StartLoading()
        {
            // A player who needs the data chain goes through sign-in, and InitializeData completes
            // the subject itself; otherwise the subject completes at once.
            if(IsLoadingNeeded)
                FirebaseManager.Auth.AuthStartAsObservable().Subscribe(InitializeData);
            else
            {
                _loadingSubject.OnNext(Unit.Default);
                _loadingSubject.OnCompleted();
            }
        }

        /// <summary>
        /// Outside Initialize: a signed-out player, or one signed in on the title (to restore a
        /// backup) whose data is not loaded yet.
        /// </summary>
        bool IsLoadingNeeded
        {
            get
            {
                return JALRERA.Utility.SceneName.ActiveNow != JALRERA.Utility.SceneName.Initialize
                    && (!FirebaseManager.Auth.IsLogined || DataManager.SaveData.SaveDataIo.FirebasePath == null);
            }
        }

        protected virtual void OnStart()
        {
        }

        void InitializeData(LoginStatus status)
        {
            _loadingSubject.OnNext(Unit.Default);

            // In the editor every run shares one fixed save path instead of the signed-in user's
            // id.
            var path = Application.isEditor ? "ZZZZZZZZZZZZZZZDEBUG" : status.User.UserId;

			DataManager.SaveData.SaveDataIo.FirebasePath = path;
            
			DataManager.InitializeMasterDataAsObservable(status.IsNewUser)
                       .DoOnCompleted(() => {
                           _loadingSubject.OnNext(Unit.Default);
			               FirebaseManager.Database.LateInitialize();
                           DataManager.WatchingSaveData();

                           // Concat runs the server check, the save data load and the asset bundle
                           // fetch one after another, each starting only when the previous one
                           // completes, so the ad and menus appear only after all three.
                           ApiManager.InitializeCheckAsObservable()
                                     .Concat(DataManager.InitializeSaveDataAsObservable().AsUnitObservable())
                                     .Concat(AssetsManager.InitializeLoadingAssetBundleAsObservable())
                                     .DoOnCompleted(() => {
                                         _loadingSubject.OnNext(Unit.Default);
                                         _loadingSubject.OnCompleted();
                                         AdManager.ShowBannerAD(AdNetwork.Lottery, BannerPosition.Bottom, true);
                                         UIManager.ShowFooterArea(true);
                                         UIManager.Header.gameObject.SetActive(DataManager.SaveData.IsRegister());
                                     }).Subscribe();
                       }).Subscribe();
        }
    }
}
