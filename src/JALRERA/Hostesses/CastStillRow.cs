/*
 * Drives one still thumbnail that holds either a cast still or an event still; each factory fills
 * just one of the two properties. A click is forwarded into selectedObserver. Its handler opens
 * CastStillList with the same reactive property, or, for an unreleased cast still, shows where the
 * still is earned.
 */
using System;
using JALRERA.UI;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using JALRERA.Hostesses;
using JALRERA.Manager;
using JALRERA.Utility;
using static JALRERA.Manager.UIManager;

namespace JALRERA.Hostesses
{
	public class CastStillRow : ContentChildren<CastStillRow>
	{
		[SerializeField] RawImage _imgStill   = null;
		[SerializeField] Button _btnContents = null;
		public ReactiveProperty<CastStillsRow> CastStillsRow = new ReactiveProperty<CastStillsRow>();
		public ReactiveProperty<EventStillData> EventStillProperty = new ReactiveProperty<EventStillData>();
		public static IObservable<CastStillRow> CreateAsObservable(CastStillsRow castStillsRow)
		{
			return CreateAsObservable()
				.Do (row => row.CastStillsRow.SetValueAndForceNotify (castStillsRow));
		}

		public static IObservable<CastStillRow> CreateWithEventStillAsObservable(EventStillData eventStill)
		{
			return CreateAsObservable()
				.Do (row => row.EventStillProperty.SetValueAndForceNotify (eventStill));
		}

		void Start ()
		{
			// targetObject and selectedObserver are inherited; the button object is registered as
			// the target, and clicks are routed through selectedObserver.
			targetObject = _btnContents.gameObject;

			_btnContents.OnClickAsObservable ()
				.Subscribe (_ => selectedObserver.OnNext (Unit.Default));

			selectedObserver.Subscribe(_ =>
			{
				AnalyticsManager.SelectContent("ボタン", "スチル表示");
				SoundManager.PlaySE ("OK");
				// A cast still takes priority, and the return keeps the event branch from running.
				if(CastStillsRow.Value != null)
				{
					// Unreleased stills show a dialog naming the chapter and whether a premium
					// purchase or an event story release earns the still.
					if(CastStillsRow.Value.IsReleased())
						TweenBaseObject<CastStillList>.ShowContentsAsObservable (null)
							.Subscribe (list => list.CastStillsRow = CastStillsRow);
					else
						Dialog.Open(DialogStyle.OK, string.Format("{0}章の{1}で獲得！", CastStillsRow.Value.Chapter, CastStillsRow.Value.IsSpecial ? "プレミアムストーリーの\n購入" : "イベントストーリーの\n解放"));
					return;
				}

				//event
				if (!EventStillProperty.Value.IsEmpty ())
				{
					TweenBaseObject<CastStillList>.ShowContentsAsObservable (null)
						.Subscribe (list => list.EventStillProperty = EventStillProperty);
				}
			});

			CastStillsRow
				.Where (row => row != null)
				.Subscribe (row => 
				{
					// Unreleased stills show the shared Empty image from the utility folder.
					var path = string.Format("sprites/casts/album/still/{0}", row.IsReleased() ? row.CastID.ToLower() : "utility");
					var file = row.IsReleased() ? row.FileName : "Empty";
					_imgStill.LoadingTexture (path, file);
				});

			//イベント用
			EventStillProperty
				.SelectMany (still => !still.IsEmpty() ?
					_imgStill.LoadingServerTextureAsObservable(still.image_path) :
					Observable.Empty<Unit>())
				.Subscribe();
		}
	}
}
