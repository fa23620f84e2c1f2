/*
 * Lists received presents. Assigning a list to Presents clears the rows, writes the message,
 * shrinks the scroll area for short lists and creates one PresentDetailRow per item. Assigning a
 * single item to Present wraps it in a one-element list and goes through the same path.
 */
using System.Collections.Generic;
using JALRERA.Manager;
using JALRERA.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.UI
{
	/// <summary>
	/// プレゼント一括受取・詳細画面
	/// </summary>
	public class PresentDetail : BaseListContents<PresentDetail>
	{
		[SerializeField]
		private Text _txtTitle;
		[SerializeField]
		private Text _txtDetail;

		private RectTransform _scrollRectTransform;

		public ReactiveProperty<List<Hostesses.PresentItems>> Presents = new ReactiveProperty<List<Hostesses.PresentItems>>();
		public ReactiveProperty<Hostesses.PresentItems> Present = new ReactiveProperty<Hostesses.PresentItems>();

		protected override void Start()
		{
			base.Start();
			// Cached in Start before the subscriptions, since the Presents handler resizes it.
			_scrollRectTransform = _scrollRect.GetComponent<RectTransform>();

			Presents
				.Where(presents =>
					presents != null
				)
				.Subscribe(presents => {

					_rectContentsParent.RemoveChildrens();

					// The 一括で wording appears only when more than one present is listed.
					_txtDetail.text = string.Format("以下のプレゼントを{0}受け取りました\n<size=32><color=red>アイテムはアイテムボックスに追加いたしました</color></size>", presents.Count > 1 ? "一括で" : string.Empty);

					if (presents.Count < 5)
					{
						var rect = _scrollRectTransform.sizeDelta;
						// Fewer than five items set the height to 90 plus 70 per extra item, e.g.
						// 3 items give 230; five or more keep the current height.
						rect.y = 90 + 70 * (presents.Count - 1);
						_scrollRectTransform.sizeDelta = rect;
					}

					// Rows are created asynchronously and parented one by one as each arrives.
					presents.ToObservable()
						.SelectMany(data => Hostesses.PresentDetailRow.CreateAsObservable(data))
						.Subscribe(row => {
							row.SetParent(_rectContentsParent);
						});

				});

			Present
				.Where(present =>
					present != null
				)
				.Subscribe(present => {
					Presents.SetValueAndForceNotify(new List<Hostesses.PresentItems> { present });
				});
		}
	}
}
