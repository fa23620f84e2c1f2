/*
 * Builds the item shop list and offers a button into the item box. Pressing it opens ItemBoxList
 * on the Items tab and logs the shop screen again when the box closes. The list is then cleared,
 * and one ItemListRow is created per shop row and added to the scroll.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;
using UniRx;
using UniRx.Triggers;

namespace JALRERA.Hostesses
{
    public class ItemList : BaseListContents<ItemList>
    {
        [SerializeField] Button _btnItemBoxList = null;

        protected override void Start()
        {
            base.Start();

            AnalyticsManager.ContentScreen("アイテムショップ", "ItemList");

            this._btnItemBoxList.gameObject.SetActive(true);
            this._btnItemBoxList.OnClickAsObservable().Subscribe(_ =>
            {
                AnalyticsManager.SelectContent("ボタン", "アイテムボックス");

                SoundManager.PlaySE("OK");
                ItemBoxList.ShowContentsAsObservable().Subscribe(itemBox =>
                {
                    itemBox.ListTypeProperty.SetValueAndForceNotify(ItemBoxList.ListType.Items);
                    itemBox.OnCloseComplete += () =>
                    {
                        AnalyticsManager.ContentScreen("アイテムショップ", "ItemList");
                    };
                });
            });

            // Clearing first keeps rows from an earlier build out of the new list.
            this._rectContentsParent.RemoveChildrens();
            Items.ShopRows()
                .ToObservable()
                .SelectMany(ItemListRow.CreateAsObservable)
                .Subscribe(row =>
                {
                    this.SetScrollContents(row);
                });
        }
    }
}
