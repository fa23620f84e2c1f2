/*
 * One present or avatar tile in CabaretPresentList. CreateAsObservable forces the given
 * PresentsRow into the new tile, and its subscription loads the icon and a pink (avatar) or blue
 * background. A click, when a row is set, opens CabaretPresentDetail and hands it both the row and
 * the SelectedPresent property shared from the list. A confirmation in the detail therefore
 * reaches the list's subscribers.
 */
using System;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.Hostesses
{
	public class CabaretPresentListRow : ContentChildren<CabaretPresentListRow>
	{
		[SerializeField]
		Button _btnConctents = null;

		[SerializeField]
		Image _imgBackground = null;

		[SerializeField]
		RawImage _imgIcon = null;

		[SerializeField]
		GameObject _frameValue = null;

		[SerializeField]
		Text _txtValue = null;

		[SerializeField]
		GameObject _frameAvaterPresented = null;

		public ReactiveProperty<PresentsRow> SelectedPresent = null;
		public ReactiveProperty<PresentsRow> PresentsRow = new ReactiveProperty<PresentsRow>();

		public static IObservable<CabaretPresentListRow> CreateAsObservable(PresentsRow presentsRow)
		{
			return CreateAsObservable().Do(row =>
			{
				row.PresentsRow.SetValueAndForceNotify(presentsRow);
			});
		}

		void Start()
		{
			_btnConctents.OnClickAsObservable()
				.Where(_ => PresentsRow.Value != null)
				.Subscribe(_ =>
				{
					AnalyticsManager.SelectContent("プレゼント選択", PresentsRow.Value.Name);
					SoundManager.PlaySE("Select");
					CabaretPresentDetail.ShowContentsAsObservable().Subscribe(detail =>
					{
						detail.PresentsRow.SetValueAndForceNotify(PresentsRow.Value);
						detail.SelectedPresent = SelectedPresent;
					});
				});

			// A selection signal from the base class acts as a click on the tile.
			selectedObserver.Subscribe(_ => _btnConctents.onClick.Invoke());

			PresentsRow.Subscribe(presentsRow =>
			{
				_imgIcon.LoadingTexture("sprites/presents", presentsRow.ID);
				_imgBackground.LoadingTexture("sprites/utility/colorbackground", presentsRow.IsAvatar ? "Pink" : "Blue");

				if (presentsRow.IsAvatar)
				{
					_frameValue.SetActive(false);
					// An avatar already released for the current cast shows its presented frame
					// and disables the button component, so it cannot be picked again.
					_frameAvaterPresented.SetActive(presentsRow.IsAvatarReleased(Casts.CurrentRow().ID));
					_btnConctents.enabled = !_frameAvaterPresented.activeSelf;
				}
				else
				{
					// Non-avatar presents show their held count in number format.
					_txtValue.text = presentsRow.HoldCount().Numbers();
				}
			});
		}
	}
}
