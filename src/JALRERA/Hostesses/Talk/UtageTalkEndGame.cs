/*
 * Runs the end of a cabaret talk. ShowFinish waits 1.25 s and plays the Spine curtain close. Its
 * completion on track 0 waits 0.25 s, slides in the character and message window, then calls
 * EndMessage after 1 s more. EndMessage shows a finish line, or an ad offer when interstitial
 * movie ads can show and the player holds zero cabaret club tickets. Every exit path goes through
 * LoadHomeSceneAsObservable, which starts the Home BGM and saves to Firebase before loading Home.
 */
using System;
using JALRERA.Manager;
using JALRERA.UI;
using Spine;
using Spine.Unity;
using UniRx;
using UnityEngine;

namespace JALRERA.Hostesses.Talk
{
	public class UtageTalkEndGame : MonoBehaviour
	{
		[Header("キャバ嬢")]
		[SerializeField]
		GameObject _panelCharacter = null;

		[SerializeField]
		GameObject _imgCharacter = null;

		[SerializeField]
		MessageWindow _messageWindow = null;

		[SerializeField]
		SkeletonGraphic _spineCurtain = null;

		const string MovieReward = "動画広告を再生しますか？\n\n<color=#ffaa99><size=46>動画広告を最後までご覧いただくと\n「キャバクラチケット ×1」\nプレゼントさせていただきます！</size></color>";

		void Start()
		{
			// Curtain and character stay hidden until the finish sequence turns them on.
			_panelCharacter.gameObject.SetActive(false);
			_spineCurtain.gameObject.SetActive(false);
		}

		public void ShowFinish()
		{
			gameObject.SetActive(true);
			Observable.TimerWithSeconds(1.25f)
				.Subscribe(_ =>
				{
					_spineCurtain.gameObject.SetActive(true);
					_spineCurtain.AnimationState.SetAnimation(0, "close", false).Complete += CurtainAnimationComplete;
				}).AddTo(this);
		}

		void EndMessage()
		{
			// Example: with ads available and a ticket count of 0, the Adsense2 message and reward
			// dialog appear. With a count of 1, the plain Finish message plays and the game goes
			// straight home.
			var IsAdMessage = AdManager.CanShowInterstialMovieAd && DataManager.SaveData.CabaretClubTicket == 0;

			if (IsAdMessage && !Application.isEditor)
			{
				AdManager.ADFMovieInterstitial.isPreparedMovieInterstitial();
			}
			
			//フィニッシュメッセージ
			_messageWindow.ShowAsObservable(CharacterMessage.GetRow("CabaretClubTalk", IsAdMessage ? "Adsense2" : "Finish")).DoOnCompleted(() =>
			{
				UIManager.PerticleCamera.enabled = true;

				if (IsAdMessage)
				{
					Dialog.Open(DialogStyle.Events, MovieReward, dialog =>
					{
						dialog.SetButtonYes(string.Empty, () =>
						{
							// A completed ad adds one ticket, saves, shows the item detail, and
							// goes home when that closes. A failed ad shows an error dialog and
							// reruns EndMessage, which offers the ad again if the conditions still
							// hold.
							AdManager.ShomMovieAd(AdNetwork.Lottery, null, reward =>
							{
								if (reward)
								{
									var itemRow = Items.GetRow(ItemID.CabaretClubTicket);
									itemRow.Add(1);

									DataManager.SaveAsObservable(Network.IO.MultiIoOptionTarget.Firebase).DoOnCompleted(() =>
									{
										//アイテム獲得演出
										PresentDetail.ShowContentsAsObservable().Subscribe(detail =>
										{
											detail.Present.SetValueAndForceNotify(new PresentItems(itemRow, 1));
											detail.OnCloseComplete += () =>
											{
												//Homeへ抜ける
												LoadHomeSceneAsObservable().Subscribe();
											};
										});
									}).Subscribe();
								}
								else
								{
									Dialog.OpenAsObservable(Dialog.Style.RewardMovieError).DoOnCompleted(EndMessage).Subscribe();
								}
							});
						});

						dialog.SetButtonNo(string.Empty, () =>
						{
							//Homeへ抜ける
							LoadHomeSceneAsObservable().Subscribe();
						});

						// Records the choice in SaveData through DontDisplayToDayMovieInterstital,
						// then goes home.
						dialog.SetButtonEvent("しばらく表示しない", () =>
						{
							DataManager.SaveData.DontDisplayToDayMovieInterstital();
							LoadHomeSceneAsObservable().Subscribe();
						});
					});
				}
				else
				{
					//Homeへ抜ける
					LoadHomeSceneAsObservable().Subscribe();
				}
			}).Subscribe();
		}
		
		static IObservable<Unit> LoadHomeSceneAsObservable()
		{
			JALRERA.Manager.SoundManager.PlayBGM("Home", 0.9f);
			// Concat subscribes to the scene load only after the save completes.
			return Observable.Concat(DataManager.SaveAsObservable(Network.IO.MultiIoOptionTarget.Firebase), UIManager.LoadSceneAnimateAsObservable(Utility.SceneName.Home));
		}
		
		void CurtainAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
		{
			// Only a completion on track 0, where the close animation was set, continues the
			// sequence.
			if (trackIndex != 0)
			{
				return;
			}

			Observable.TimerWithSeconds(0.25f)
				.DoOnCompleted(() =>
				{
					//キャバ嬢表示開始
					_panelCharacter.SetActive(true);
					iTween.MoveFrom(_imgCharacter.gameObject, iTween.Hash("x", -1000, "time", 1));
					iTween.MoveFrom(_messageWindow.gameObject, iTween.Hash("x", 1000, "time", 1));

					Observable.TimerWithSeconds(1).Subscribe(_ =>
					{
						EndMessage();
					}).AddTo(this);
				}).Subscribe().AddTo(this);
		}
	}
}
