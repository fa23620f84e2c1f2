/*
 * Detail popup for one present or avatar, opened from CabaretPresentListRow. Its PresentsRow
 * subscription fills the name, description, icon and a pink (avatar) or blue background, and shows
 * the held count only for non-avatars. Enter, once a row is set, pushes that row into
 * SelectedPresent and then dismisses the popup. SelectedPresent is the property the opener
 * assigned from the list, so it must be set before Enter is pressed.
 */
using JALRERA.Hostesses;
using JALRERA.Manager;
using JALRERA.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.UI
{
	public class CabaretPresentDetail : TweenBaseObject<CabaretPresentDetail>
	{
		[SerializeField]
		Text _txtName = null;

		[SerializeField]
		Text _txtDetail = null;

		[SerializeField]
		Image _imgBackground = null;

		[SerializeField]
		RawImage _imgIcon = null;

		[SerializeField]
		GameObject _frameValue = null;

		[SerializeField]
		Text _txtValue = null;

		[SerializeField]
		Button _btnEnter = null;

		public ReactiveProperty<PresentsRow> SelectedPresent = null;
		public ReactiveProperty<PresentsRow> PresentsRow = new ReactiveProperty<PresentsRow>();

		protected override void Start()
		{
			base.Start();

			_btnEnter.OnClickAsObservable()
				.Where(_ => PresentsRow.Value != null)
				.Subscribe(_ =>
				{
					AnalyticsManager.SelectContent("ボタン", "注文確定");
					SoundManager.PlaySE("TalkSelected");
					// SetValueAndForceNotify notifies even when the same present is chosen twice
					// in a row.
					SelectedPresent.SetValueAndForceNotify(PresentsRow.Value);
					Dismiss();
				});

			PresentsRow.Subscribe(presentsRow =>
			{
				_txtName.text = presentsRow.Name;
				_txtDetail.text = presentsRow.Description;
				_imgIcon.LoadingTexture("sprites/presents", presentsRow.ID);
				_imgBackground.LoadingTexture("sprites/utility/colorbackground", presentsRow.IsAvatar ? "Pink" : "Blue");

				if (presentsRow.IsAvatar)
				{
					_frameValue.SetActive(false);
				}
				else
				{
					_frameValue.SetActive(true);
					_txtValue.text = presentsRow.HoldCount().Numbers();
				}
			});
		}
	}
}
