/*
 * End-of-slot panel that slides in a character and a message, then reports through the returned
 * observable whether the player chose to watch a reward ad. The message label is fixed when
 * ShowAsObservable is called, not when the observable is subscribed. Only the "Adsense" label
 * leads to the Yes/No dialog, and every path ends with one OnNext followed by OnCompleted.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UniRx;
using JALRERA.UI;
using JALRERA.Utility;
using JALRERA.Manager;

namespace JALRERA.Hostesses
{
	public class SlotFinishPanel : MonoBehaviour
	{
		[Header("キャバ嬢")]
		[SerializeField]
		GameObject			_imgCharacter		= null;

		[SerializeField]
		MessageWindow		_messageWindow		= null;

		const string MovieReward = "広告動画を再生しますか？\n\n<size=46><color=#ffaa99>動画を再生していただけると\nさらに<size=50><color=#ffaa00>「100ゲーム」</color></size>\n追加で遊べるようになります！</color>\n（オートプレイも継続されます）</size>";

		public IObservable<bool> ShowAsObservable(string dateTimeStamp, bool isEmptyMoney)
		{
			gameObject.SetActive(true);
			_messageWindow.TextReset();

			// iTween MoveFrom animates from the given x back to the current position, so both
			// pieces slide in from opposite sides over one second.
			iTween.MoveFrom(_imgCharacter.gameObject, iTween.Hash("x", -1000, "time",1));
			iTween.MoveFrom(_messageWindow.gameObject, iTween.Hash("x", 1000, "time",1));

			string messageLabel	= "Adsense";

			if(isEmptyMoney)
			{
				messageLabel = "Empty";
			}
			else if(DataManager.SaveData.IsSlotLimitOverToday(dateTimeStamp))
			{
				messageLabel = "Finish";
			}
			else if(UnityEngine.Random.Range(1,10) <= 3)
			{
				// Integer Random.Range excludes its upper bound, giving 1 to 9, so about one call
				// in three ends with "Finish" even when the daily limit is not reached.
				messageLabel = "Finish";
			}

			return Observable.Create<bool>(observer => 
			{
				// The one-second wait matches the slide-in time, so the message starts once both
				// pieces are in place.
				return Observable
					.Concat
					(
						Observable.TimerWithSeconds(1f).AsUnitObservable(),
						_messageWindow.ShowAsObservable(CharacterMessage.GetRow("Slot", messageLabel))
					)
					.DoOnCompleted(() =>
					{
						if (messageLabel == "Adsense")
						{
							Dialog.Open(DialogStyle.YesNo, MovieReward, (dialog) => 
							{
								dialog.SetButtonYes("", () =>
								{
									observer.OnNext(true);
									observer.OnCompleted();
								});

								// Declining shows the finish message first and emits false only
								// after that message completes.
								dialog.SetButtonNo("", () =>
								{
									_messageWindow
										.ShowAsObservable(CharacterMessage.GetRow("Slot", "Finish"))
										.DoOnCompleted(() =>
										{
											observer.OnNext(false);
											observer.OnCompleted();
										})
										.Subscribe();
								});
							});
						}
						else
						{
							observer.OnNext(false);
							observer.OnCompleted();
						}
					})
					.Subscribe()
					.AddTo(this)
				;
			});
		}
	}
}
