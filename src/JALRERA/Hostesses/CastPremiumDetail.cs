/*
 * Offers a premium upgrade for a cast's next unreleased special chapter, priced at 10 diamonds
 * drawn from the free and paid balances together. Setting CastData fills the chapter text and
 * banner. The purchase button spends the diamonds, releases the chapter and grants chapter
 * bonuses, then records a diamond history entry and saves before offering to play the story. With
 * too few diamonds it shows a credit-empty dialog followed by the credit list.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using JALRERA;
using JALRERA.UI;
using JALRERA.UI.uGUI;
using JALRERA.Hostesses;
using JALRERA.Hostesses.Talk;
using JALRERA.Manager;
using JALRERA.Utility;
using static JALRERA.Utility.UGUIExtensions;

namespace JALRERA.Hostesses
{
	public class CastPremiumDetail : TweenBaseObject<CastPremiumDetail>
	{
		[SerializeField] Text _txtChapter            = null;
		[SerializeField] Button _btnPremiumPurchase = null;
		[SerializeField] RawImage _imgBannerPremium  = null;

		public ReactiveProperty<CastData> CastData = new ReactiveProperty<CastData>();

		protected override void Start ()
			{
				base.Start ();
				AnalyticsManager.ContentScreen("プレミアム購入", "CastPremiumDetail");

				// The panel destroys its own object 0.1 seconds after its close animation
				// finishes.
				OnCloseComplete += () => Destroy (this.gameObject, 0.1f);

			_btnPremiumPurchase.OnClickAsObservable ()
				.Where (_ => CastData.Value != null)
				.Subscribe (_ => {
					AnalyticsManager.SelectContent ("ボタン", "プレミアム購入");
					SoundManager.PlaySE ("OK");
					int chapter = CastStills.Rows (CastData.Value.CastID).Find (row => row.IsSpecial && !CastData.Value.IsPremiumReleased (row.Chapter)).Chapter; // ここで取っておかないと解放後抜けない

					//プレミアムストーリー開放処理
					if (10 <= DataManager.SaveData.FreeDia + DataManager.SaveData.Dia)
					{
						_btnPremiumPurchase.interactable = false;
						// The paid balance before spending is kept so SaveDiaHistoryAsObservable
						// can split the 10-diamond cost across the two history values.
						int beforeTollDia = DataManager.SaveData.Dia;
						DataManager.SaveData.UseDia (10);
						CastData.Value.PremiumRelease (chapter);

						// In the talk scene the panel just closes, and the chapter bonuses,
						// history save and follow-up dialog are all skipped.
						if (UIManager.CurrentSceneName == SceneName.CabaretClubTalk)
						{
							Close ();
							return;
						}

						//章開放時Point、Love付与処理
						if (chapter == 4)
						{
							// Only chapters 4 and 5 grant Point and Love on release; other
							// chapters get none.
							CastData.Value.Point += 2000;
						    CastData.Value.Love += 150;
						}
						else if (chapter == 5)
						{
							CastData.Value.Point += 4000;
						    CastData.Value.Love += 500;
						}

						//履歴値保存処理
						SaveDiaHistoryAsObservable (beforeTollDia)
							.AsUnitObservable ()
							.Concat (DataManager.SaveAsObservable (Network.IO.MultiIoOptionTarget.Firebase))
							.DoOnCompleted (() => {
									// Runs after the history call and then the Firebase save have
									// both completed, since Concat subscribes to the save only
									// after the history call finishes.
									AnalyticsManager.PurchasePremiumStory(CastData.Value.CastName(), chapter);
									Close();
									bool isCurrentHome = UIManager.CurrentSceneName == SceneName.Home;
									var msg = "<size=46>プレミアムストーリーと\nプレミアムスチルを開放しました！\n\n";
									msg += isCurrentHome ? "キャバクラに行ってプレミアムストーリーを堪能しよう！</size>" : "プレミアムストーリーを再生しますか？</size>";
									Dialog.Open(isCurrentHome ? DialogStyle.Detail : DialogStyle.YesNo,
										msg,
										dialog => dialog.SetButtonYes("", () =>
										{
											// From the Home scene the Yes button does not start
											// playback.
											if (isCurrentHome) 
											{
												return;
											}
											AnalyticsManager.SelectContent ("ボタン", "プレミアム再生");
											CabaretClubTalkScene.OpenChapterReflection (CastData.Value.CastID, chapter, true);
											SoundManager.FadeOutBGM(0.9f);
											// The default camera and canvas are turned off, unused
											// assets are unloaded, and only then is the talk scene
											// loaded.
											UIManager.DefaultCamera.enabled = false;
											UIManager.DefaultCanvas.enabled = false;
											Resources.UnloadUnusedAssets ().AsObservable ().AsUnitObservable ()
												.Concat (UIManager.LoadSceneAnimateAsObservable (SceneName.CabaretClubTalk))
												.Subscribe ();
										})
									);
								})
							.Subscribe ();
						// Code past this block runs only when the combined balance is below 10.
						return;
					}

					//ダイヤ購入唆し処理
					Dialog.OpenAsObservable (Dialog.Style.CreditEmpty)
						.AsUnitObservable ()
						.Concat (TweenBaseObject<CreditList>.ShowContentsAsObservable (null)
							.Do (list => list.OnCloseComplete += () => {
		                        AnalyticsManager.ContentScreen("プレミアム購入", "CastPremiumDetail");
		                    })
							.AsUnitObservable ())
						.Subscribe ();
				});
				
				
				CastData.Subscribe (castData => {
					// Uses the same search as the purchase handler: the first special still row
					// whose chapter is not yet premium-released gives the chapter to offer.
					int chapter = CastStills.Rows(castData.CastID).Find(row => row.IsSpecial && !castData.IsPremiumReleased(row.Chapter)).Chapter;
					_txtChapter.text = string.Format("{0}章のストーリーを\n「ノーマル」から「プレミアム」へ\nアップグレードすることができます！\n\nアップグレードしますか？", chapter);
					_imgBannerPremium.LoadingTexture ("sprites/casts/banners/premium", castData.CastID);
				});
			}
		
		/// <summary>
		/// Splits the 10-diamond cost into two history values from the paid balance before
		/// spending. With 4 it sends -4 and -6, and with 25 it sends -10 and 0.
		/// </summary>
		static IObservable<ApiResponse> SaveDiaHistoryAsObservable (int beforTollDia = 0)
		{
			string buyWhere = string.Empty;
			string method = string.Empty;
			int fDia = 0;
			int dia = 0;
			buyWhere = "プレミアムストーリー";
			method = "プレミアムストーリー購入";
			if (beforTollDia >= 10)
			{
				fDia = -10;
			}
			else
			{
				fDia = -beforTollDia;
				dia = -(10 - beforTollDia);
			}
			return ApiManager.SaveDiaHistoryAsObservable (
				buyWhere,
				method,
				fDia,
				dia
			);
		}
	}
}
