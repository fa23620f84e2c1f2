/*
 * Renders one received present as an icon, a name and a quantity. CreateAsObservable creates a row
 * and pushes the data into PresentItemData in a Do step. The subscription made in Start therefore
 * fills the row as soon as a non-null value arrives. CategoryID picks which master table supplies
 * the name and which sprite folder supplies the icon.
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
	/// <summary>
	/// プレゼント一括受取・詳細画面のリスト部分
	/// </summary>
	public class PresentDetailRow : ContentChildren<PresentDetailRow>
	{
		/// <summary>
		/// Each non-null value refreshes the row, and null is ignored.
		/// </summary>
		public readonly ReactiveProperty<PresentItems> PresentItemData = new ReactiveProperty<PresentItems>();

		[SerializeField]
		private RawImage _imgItem;
		[SerializeField]
		private Text _txtName;
		[SerializeField]
		private Text _txtValue;

		/// <summary>
		/// 内容更新
		/// </summary>
		/// <param name="items"></param>
		/// <returns></returns>
		public static IObservable<PresentDetailRow> CreateAsObservable(PresentItems items)
		{
			// Do runs for each created row before subscribers receive it, so callers get a row
			// that already holds its data.
			return CreateAsObservable().Do(row => {
				row.PresentItemData.SetValueAndForceNotify(items);
			});
		}

		/// <summary>
		/// Start
		/// </summary>
		private void Start()
		{
			PresentItemData
				.Where(data =>
					data != null
				)
				.Subscribe(presentItemData => {

					_txtValue.text = string.Format("×{0}", presentItemData.Value);
					// CategoryID is converted to CategoryType; an ID with no matching case leaves
					// the icon and name untouched, but the quantity text is still set above.
					switch ((CategoryType)System.Enum.ToObject(typeof(CategoryType), presentItemData.CategoryID))
					{
						case CategoryType.Dia:
							_imgItem.LoadingTexture("sprites/items", "ID_6");
							_txtName.text = "キュレジット";
							break;

						case CategoryType.Items:
							var itemRow = Items.GetRow(presentItemData.ItemID);
							// Item icons are looked up by the item row's ID, whereas presents and
							// characters use the raw ItemID.
							_imgItem.LoadingTexture("sprites/items", itemRow.ID);

							switch (itemRow.GetItemID())
							{
								case ItemID.MovieReward:
									_txtName.text = string.Format("{0}", itemRow.Name);
									// Movie rewards hide the quantity by deactivating the value
									// text's parent object.
									_txtValue.transform.parent.gameObject.SetActive(false);
									break;

								default:
									_txtName.text = string.Format("{0}", itemRow.Name);
									break;
							}
							break;

						case CategoryType.Presents:
							var presentsRow = Presents.GetRow(presentItemData.ItemID);
							_imgItem.LoadingTexture("sprites/presents", presentItemData.ItemID);
							_txtName.text = string.Format("{0}", presentsRow.Name);
							break;

						case CategoryType.Characters:
							var characterRow = Characters.GetRow(presentItemData.ItemID);
							_imgItem.LoadingTexture("sprites/staff/characters", presentItemData.ItemID);
							_txtName.text = string.Format("{0}", characterRow.Name);
							break;

						case CategoryType.Works:
							var workRow = Works.GetRow(presentItemData.ItemID);
							// Works have no icon, so the image object is hidden; only the Money
							// case turns it back on.
							_imgItem.gameObject.SetActive(false);
							_txtName.text = string.Format("{0}", workRow.Name);
							break;

						case CategoryType.Money:
							_imgItem.gameObject.SetActive(true);
							_imgItem.LoadingTexture("sprites/items", "ID_7");
							_txtName.text = string.Format("{0}", "マニー");
							break;
					}

				});
		}
	}
}
