/*
 * A list row for one job that the current character can be sent to. CreateAsObservable builds the
 * row and seeds Workings, and the Workings subscription then fills in the name, type, icons,
 * duration and pay, or the lock image. A button tap is passed into selectedObserver. Its handler
 * opens WorkingsDetail only when the job is released and can take a worker. The detail screen gets
 * this row's own CharactersRow and Workings properties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using JALRERA;
using JALRERA.UI;
using JALRERA.Manager;
using JALRERA.Utility;

namespace JALRERA.Hostesses {
	public class WorkingsListRow : ContentChildren<WorkingsListRow> {
		
		[SerializeField] Image _imgBackground = default;
		[SerializeField] GameObject _frameNormal = default;
		[SerializeField] Button _btnWorkings = default;

		[SerializeField] Text _txtWorkName 			= default;
		[SerializeField] GameObject _frameWorksIcon = default;
		[SerializeField] List<RawImage> _worksFrame = default;
		[SerializeField] Text _txtTypeValue 		= default;
		[SerializeField] Text _txtTimeValue 		= default;
		[SerializeField] Text _txtMoneyValue 		= default;
		[SerializeField] GameObject _imgRock 		= default;

		public ReactiveProperty<CharactersRow> CharactersRow;
		
		/// <summary>
		/// 雇っているキャラクター
		/// </summary>
		public readonly ReactiveProperty<Workings> Workings = new ReactiveProperty<Workings>();
		
		
		public static IObservable<WorkingsListRow> CreateAsObservable(ReactiveProperty<CharactersRow> charactersRow, WorksRow worksRow) {
			return WorkingsListRow.CreateAsObservable().Do((row) => {
				row.CharactersRow = charactersRow;
				// The Workings is created fresh for this job and character. ReactiveProperty
				// replays its value to subscribers, so the display still fills in even though
				// Start subscribes later.
				row.Workings.SetValueAndForceNotify(new Workings(){WorkID=worksRow.ID, CharacterID=charactersRow.Value.ID, StartTime=DateTime.MinValue.ToShortDateString()});
			} );
		}
        void Start() {
			_btnWorkings.OnClickAsObservable().Subscribe(_ => {
				selectedObserver.OnNext(Unit.Default);
			} );

			// Selections that arrive before Workings is set are dropped here.
			selectedObserver.Where(_ => { return Workings.Value != null; } ).Subscribe(_ => {
				// The tap is logged even when the job turns out to be locked or full and no detail
				// opens.
				AnalyticsManager.SelectContent("ボタン", Workings.Value.Work().Name);
				WorksRow worksRow = Workings.Value.Work();
				if(worksRow.IsReleased() && worksRow.CanDispatchWorker()) {
					SoundManager.PlaySE("OK");
					WorkingsDetail.ShowContentsAsObservable().Subscribe((detail) => {
						// The same ReactiveProperty objects are handed over, not copies, so
						// changes made in the detail screen reach this row's subscriptions.
						detail.CharactersRow = CharactersRow;
						detail.Workings = Workings;
					} );
				}
			} );

			Workings.Where(a => { return (a != null); } ).Subscribe((workings) => {
				WorksRow worksRow = workings.Work();
				bool isReleased = worksRow.IsReleased();
				// Locked rows have the Button component switched off entirely. Released rows keep
				// it on and use interactable to show whether a worker can be sent.
				_btnWorkings.enabled = isReleased;
				_frameNormal.SetActive(isReleased);
				_frameWorksIcon.SetActive(isReleased);
				_imgRock.SetActive(!isReleased);
				_imgBackground.LoadingTexture("sprites/works/background", isReleased?"Normal":"Empty");
				if(isReleased) {
					_txtWorkName.text = worksRow.Name;
					_txtTypeValue.text = worksRow.Type;
					_txtTypeValue.color = worksRow.TypeColor();
					_worksFrame.ForEach((img) => {
						// IndexOf gives each image its slot position, which picks that slot's
						// icon.
						string spriteName = worksRow.WorkIconName(_worksFrame.IndexOf(img));
						img.LoadingTexture("sprites/works/frame", spriteName);
					} );
					_txtTimeValue.text = worksRow.Minute.Times();
					_txtMoneyValue.text = worksRow.Money.Numbers();
					_btnWorkings.interactable = worksRow.CanDispatchWorker();
				}
			});
        }
	}
}
