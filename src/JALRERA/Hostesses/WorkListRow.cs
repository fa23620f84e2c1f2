/*
 * A row on the job introduction list. Setting WorksRow, usually through CreateAsObservable,
 * repaints it. A locked job shows its unlock price. A released job shows its diamond cost to
 * widen, or a label saying it is already widened. Both a selection and a button tap lead to one
 * click handler. That handler opens WorkDetail with this row's WorksRow and logs the list screen
 * again when the detail closes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UniRx;
using UniRx.Triggers;
using JALRERA.UI;
using JALRERA.Manager;
using JALRERA.Utility;
using System.Collections.Generic;

namespace JALRERA.Hostesses {
	public class WorkListRow : ContentChildren<WorkListRow> {
		[SerializeField] Button _btnContents = default;

		[SerializeField] Image _imgBackground 			= default;
		[SerializeField] Text _txtName 					= default;
		[SerializeField] Text _txtTypeValue 			= default;
		[SerializeField] Text _txtStatus 				= default;
		[SerializeField] GameObject _frameWorksIcon 	= default;
		[SerializeField] List<RawImage> _worksFrame 	= default;
		
		[Header("Money")]
		[SerializeField] GameObject _frameMoney			= default;
		[SerializeField] Text _txtMoneyValue 			= default;
		
		[Header("Dia")]
		[SerializeField] GameObject _frameDia 			= default;
		[SerializeField] Text _txtDiaValue 				= default;

		[Header("Empty")]
		[SerializeField] GameObject _frameEmpty			= default;

		public readonly ReactiveProperty<WorksRow> WorksRow = new ReactiveProperty<WorksRow>();
		
		public static IObservable<WorkListRow> CreateAsObservable(WorksRow worksRow) {
			return WorkListRow.CreateAsObservable().Do((row) => {
				row.WorksRow.SetValueAndForceNotify(worksRow);
			} );
		}
        void Start() {
			selectedObserver.Subscribe(_ => {
				// Sending selection through onClick lets it share the tap path's analytics, sound
				// and detail opening.
				_btnContents.onClick.Invoke();
			} );
			_btnContents.OnClickAsObservable().Where((a) => { return (WorksRow.Value != null); } ).Subscribe((a) => {
				AnalyticsManager.SelectContent("ボタン", WorksRow.Value.Name);
				SoundManager.PlaySE("OK");
				WorkDetail.ShowContentsAsObservable().Subscribe((workDetail) => {
					workDetail.WorksRow = WorksRow;
					// This logs the return to the list screen after the detail closes.
					workDetail.OnCloseComplete += (() => {
						AnalyticsManager.ContentScreen("仕事紹介", "WorkList");
					} );
				} );
			} );
			WorksRow.Where(work => { return work!=null; } ).Subscribe((work) => {
				bool isRelease = work.IsReleased();
				// Widening is only checked for released jobs, so a locked job never shows the
				// diamond frame.
				bool canExtension = isRelease && work.CanExtension();

				_txtName.text = work.Name;
				_txtTypeValue.text = work.Type;
				_txtTypeValue.color = work.TypeColor();
				_frameWorksIcon.SetActive(isRelease);
				// Each branch leaves exactly one of the money, diamond and empty frames active.
				if(isRelease){
					_frameMoney.SetActive(false);
					if(canExtension) {
						_frameDia.SetActive(true);
						_frameEmpty.SetActive(false);
						_txtDiaValue.text = work.Extension.Numbers();
						_txtStatus.text = string.Empty;
					}
					else {
						_frameDia.SetActive(false);
						_frameEmpty.SetActive(true);
						_txtStatus.text = "仕事枠 拡張済み";
						_imgBackground.LoadingTexture("sprites/works/background", "Empty");
					}
					_worksFrame.ForEach((img) => {
						img.LoadingTexture("sprites/works/frame", work.WorkIconName(_worksFrame.IndexOf(img), true));
					} );
				}
				else {
					_frameMoney.SetActive(true);
					_frameDia.SetActive(false);
					_frameEmpty.SetActive(false);
					// Release is the unlock price, shown in the money frame.
					_txtMoneyValue.text = work.Release.Numbers();
					_txtStatus.text = string.Empty;
				}
			});
        }
	}
}
