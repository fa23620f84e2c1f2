/*
 * Displays one entry of the item box list and opens a detail view when tapped. The owner fills one
 * of ItemsRow, PresentsRow or AvatarsRow. The matching subscription sets the name, icons and count
 * and records the kind in ListTypeProperty, which switches between the count layout and the
 * cast-icon layout. A tap passes the stored value of that kind to a newly shown ItemBoxDetail.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;
using UniRx;

namespace JALRERA.Hostesses
{
    public class ItemBoxListRow : ContentChildren<ItemBoxListRow>
    {
        [SerializeField] Button _btnContents = null;
        [SerializeField] Image _imgBackground = null;
        [SerializeField] Image _imgIconBackground = null;
        [SerializeField] RawImage _imgIcon = null;
        [SerializeField] RawImage _imgCastIcon = null;
        [SerializeField] Text _txtName = null;
        [SerializeField] Text _txtItemHoldTitle = null;
        [SerializeField] Text _txtItemHoldValue = null;
        [SerializeField] Text _txtAvaterStatus = null;

        /// <summary>
        /// Holds the data kind this row last received, read by both the layout subscription and the
        /// tap handler.
        /// </summary>
        private readonly ReactiveProperty<ItemBoxList.ListType> ListTypeProperty
      = new ReactiveProperty<ItemBoxList.ListType>();
        public readonly ReactiveProperty<ItemsRow> ItemsRow = new ReactiveProperty<ItemsRow>();
        public readonly ReactiveProperty<PresentsRow> PresentsRow = new ReactiveProperty<PresentsRow>();
        public readonly ReactiveProperty<ItemBoxList.AvatarData> AvatarsRow = new ReactiveProperty<ItemBoxList.AvatarData>();

        private void Start()
        {
            // Avatars hide the held-count texts and show the owning cast's icon. Items and
            // presents do the reverse and also hide the avatar status text, which only the avatar
            // subscription turns on.
            this.ListTypeProperty.Subscribe(type =>{

                if (type == ItemBoxList.ListType.Avatars) {

                    this._txtItemHoldTitle.gameObject.SetActive(false);
                    this._txtItemHoldValue.gameObject.SetActive(false);
                    this._imgCastIcon.gameObject.SetActive(true);

                } else {
                    
                    this._txtItemHoldTitle.gameObject.SetActive(true);
                    this._txtItemHoldValue.gameObject.SetActive(true);
                    this._imgCastIcon.gameObject.SetActive(false);
                    this._txtAvaterStatus.gameObject.SetActive(false);

                }
            });

            // Null is skipped so the unset value does not draw an empty row.
            this.ItemsRow.Where(row => { return row != null; }).Subscribe(row =>
           {
               this.ListTypeProperty.SetValueAndForceNotify(ItemBoxList.ListType.Items);
               this._txtName.text = row.Name;
               this._imgIconBackground.LoadingTexture("sprites/utility/colorbackground", "Blue");
               // Formats with thousands separators and the 個 counter, so 1234 becomes "1,234個".
               this._txtItemHoldValue.text = row.Count().ToString("#,0個");
               this._imgIcon.LoadingTexture("sprites/items", row.ID);
           });

            this.PresentsRow.Where(row => { return row != null; }).Subscribe(row =>
           {
               this.ListTypeProperty.SetValueAndForceNotify(ItemBoxList.ListType.Presents);
               this._txtName.text = row.Name;
               this._imgIconBackground.LoadingTexture("sprites/utility/colorbackground", "Green");
               this._txtItemHoldValue.text = row.HoldCount().ToString("#,0個");
               this._imgIcon.LoadingTexture("sprites/presents", row.ID);
           });

            // AvatarData is a struct, so the unset value is found with IsEmpty rather than a null
            // check.
            this.AvatarsRow.Where(row => { return !row.IsEmpty(); }).Subscribe(row =>
           {
               this.ListTypeProperty.SetValueAndForceNotify(ItemBoxList.ListType.Avatars);
               var avatar = row.Avatar;
               var presentRow = avatar.PresentsRow();
               var isDefault = avatar.IsDefault();
               this._imgIconBackground.LoadingTexture("sprites/utility/colorbackground", "Pink");
               this._txtName.text = isDefault ? "いつものドレス" : presentRow.Name;
               // The status line shows for the default dress or a purchased avatar. It reads as
               // presented when the avatar is released for this cast, and as purchased otherwise.
               this._txtAvaterStatus.gameObject.SetActive(isDefault ? true : avatar.IsPurchased(row.CastId));
               this._txtAvaterStatus.text = avatar.IsReleased(row.CastId) ? "プレゼント済み" : "購入済み";
               this._imgCastIcon.LoadingTexture("sprites/casts/boxicon", row.CastId);
               // Default avatars load from the cast avatar folder under the lowercased type, and
               // others from the presents folder. Both use the linked present row's ID as the file
               // name.
               var path = string.Format("sprites/{0}", isDefault ? "casts/avatar/" + avatar.TypeToLower() : "presents");
               this._imgIcon.LoadingTexture(path, presentRow.ID);
           });

            // Clicks go through selectedObserver, so anything else that pushes to it opens the
            // same detail view.
            this._btnContents.OnClickAsObservable().Subscribe(_ => this.selectedObserver.OnNext(Unit.Default));
            this.selectedObserver.Subscribe(_ =>
            {
                SoundManager.PlaySE("OK");
                TweenBaseObject<ItemBoxDetail>.ShowContentsAsObservable().Subscribe(detail =>
                {
                    // Only the property matching the last received kind is passed on, so the
                    // detail shows what this row shows.
                    switch (this.ListTypeProperty.Value)
                    {
                        case ItemBoxList.ListType.Items:
                            detail.ItemsRow.SetValueAndForceNotify(this.ItemsRow.Value);
                            break;

                        case ItemBoxList.ListType.Presents:
                            detail.PresentsRow.SetValueAndForceNotify(this.PresentsRow.Value);
                            break;

                        case ItemBoxList.ListType.Avatars:
                            detail.AvatarsRow.SetValueAndForceNotify(this.AvatarsRow.Value);
                            break;
                    }
                });
            });

        }
    }
}
