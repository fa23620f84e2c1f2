/*
 * Builds the item box screen: a scrollable list with three tabs for held items, held presents and
 * the non-default avatars of each enabled cast. ListTypeProperty holds the active tab. Each change
 * clears the rows, rebuilds them as ItemBoxListRow from the matching data, and shows the empty
 * frame when nothing qualifies. The toggles and the property drive each other: a toggle turned on
 * writes the property, and a property change turns on the matching toggle, with equality checks
 * ending the loop.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;
using UniRx;

namespace JALRERA.Hostesses
{
    public class ItemBoxList : BaseListContents<ItemBoxList>
    {
        [SerializeField] GameObject _emptyFrame = null;
        [SerializeField] Text _txtEmptyTitle = null;
        /// <summary>
        /// Indexed by ListType, so element 0 is Items, 1 is Presents and 2 is Avatars. Toggle
        /// indexes are cast straight to the enum, so reordering this list changes which tab each
        /// toggle opens.
        /// </summary>
        [SerializeField] List<Toggle> _typeToggles = null;

        public enum ListType
        {
            Items,
            Presents,
            Avatars
        }
        public readonly ReactiveProperty<ListType> ListTypeProperty = new ReactiveProperty<ListType>();

        /// <summary>
        /// Pairs an avatar with its cast, because purchase and release are checked per cast ID. A
        /// default struct has a null CastId, which IsEmpty reports, so rows can skip the unset
        /// value.
        /// </summary>
        public struct AvatarData
        {
            public string CastId;
            public CastAvatarsRow Avatar;

            public AvatarData(string castId, CastAvatarsRow row)
            {
                this.CastId = castId; this.Avatar = row;
            }

            public bool IsEmpty()
            {
                return string.IsNullOrEmpty(this.CastId);
            }

            public bool IsPurchased()
            {
                return this.Avatar.IsPurchased(this.CastId);
            }

            public bool isReleased()
            {
                return this.Avatar.IsReleased(this.CastId);
            }
        }

        protected override void Start()
        {
            base.Start();

            AnalyticsManager.ContentScreen("アイテムボックス", "ItemBoxList");

            this.ListTypeProperty.Subscribe(type =>
           {
               this._rectContentsParent.RemoveChildrens();

               switch (type)
               {
                   case ListType.Items:
                       {
                           // Only items held at least once get a row.
                           var rows = Items.Rows().FindAll(row => { return 0 < row.Count(); });
                           this._emptyFrame.SetActive(rows.Count <= 0);
                           if (this._emptyFrame.activeSelf)
                           {
                               this._txtEmptyTitle.text = "アイテムを持っていません";
                           }
                           else
                           {
                               // Creates one row per item. The Do step fills the row's data before
                               // adding it to the scroll, and the final Subscribe starts the
                               // chain.
                               rows.ToObservable()
                                   .SelectMany(itemsRow => ContentChildren<ItemBoxListRow>.CreateAsObservable()
                                       .Do(row =>
                                       {
                                           row.ItemsRow.SetValueAndForceNotify(itemsRow);
                                           this.SetScrollContents(row);
                                       }))
                                   .Subscribe();
                           }
                           break;
                       }

                   case ListType.Presents:
                       {
                           var rows = Presents.HoldPresentRows();
                           this._emptyFrame.SetActive(rows.Count <= 0);
                           if (this._emptyFrame.activeSelf)
                           {
                               this._txtEmptyTitle.text = "アイテムを持っていません";
                           }
                           else
                           {
                               rows.ToObservable()
                                   .SelectMany(presentsRow => ContentChildren<ItemBoxListRow>.CreateAsObservable()
                                       .Do(row =>
                                       {
                                           row.PresentsRow.SetValueAndForceNotify(presentsRow);
                                           SetScrollContents(row);
                                       }))
                                   .Subscribe();
                           }
                           break;
                       }

                   case ListType.Avatars:
                       {
                           var castRows = Casts.Rows().FindAll(row => { return row.Enable; });
                           // Maps each enabled cast ID to its non-default avatars that are
                           // purchased or released for that cast. ToDictionary throws on a
                           // repeated key, so cast IDs must be unique.
                           var listData = castRows.ToDictionary(cast => cast.ID, cast =>
                               CastAvatars.Rows().FindAll(row =>
                                   !row.IsDefault() && (row.IsPurchased(cast.ID) || row.IsReleased(cast.ID))));

                           // Counts the casts with at least one avatar. The empty frame shows only
                           // when that count is zero, for example three casts holding 0, 0 and 0
                           // avatars.
                           this._emptyFrame.SetActive(listData.Values.Count(ids => 0 < ids.Count) <= 0);
                           if (this._emptyFrame.activeSelf)
                           {
                               this._txtEmptyTitle.text = "アバターを持っていません";
                               // Returning here skips the toggle sync at the end of this handler
                               // when the avatar list is empty.
                               return;
                           }
                           else
                           {
                               // Puts the selected cast first, because comparing row2 to row1
                               // sorts true before false, and breaks ties by ascending ID. Avatar
                               // rows are created in this cast order.
                               castRows.Sort((row1, row2) =>
                               {
                                   var result = row2.IsSelected().CompareTo(row1.IsSelected());
                                   return result == 0 ? row1.ID.CompareTo(row2.ID) : result;
                               });
                               castRows.ForEach(cast =>
                               {
                                   listData[cast.ID].ForEach(avatar =>
                                   {
                                       ContentChildren<ItemBoxListRow>.Create(row =>
                                       {
                                           row.AvatarsRow.SetValueAndForceNotify(new AvatarData(cast.ID, avatar));
                                           this.SetScrollContents(row);
                                       });
                                   });
                               });
                           }
                           break;
                       }
               }

               // If no toggle is on, Find gives null and IndexOf gives -1, which never equals a
               // valid type, so the matching toggle is switched on. The toggle handler below then
               // sees the property already holds this type and does not notify again.
               var listIndex = (ListType)this._typeToggles.IndexOf(this._typeToggles.Find(toggle => { return toggle.isOn; }));
               if (listIndex != type)
               {
                   this._typeToggles[(int)type].isOn = true;
               }
           });

            this._typeToggles.ForEach(toggle =>
           {
               // The active tab cannot be pressed again while it is selected.
               toggle.interactable = !toggle.isOn;
               // Skip(1) drops the value OnValueChangedAsObservable reports on subscription, so
               // only real changes are handled.
               toggle.OnValueChangedAsObservable().Skip(1).Subscribe(isOn =>
               {
                   toggle.interactable = !isOn;
                   if (!isOn)
                   {
                       // A toggle turned off goes back to its Normal animator state and leaves the
                       // property alone.
                       toggle.animator.ResetTrigger("Highlighted");
                       toggle.animator.SetTrigger("Normal");
                       return;
                   }

                   var type = (ListType)this._typeToggles.IndexOf(toggle);
                   // Stops a toggle switched on by the property sync from replaying the sound and
                   // rebuilding the list a second time.
                   if (this.ListTypeProperty.Value != type)
                   {
                       SoundManager.PlaySE("Select");
                       this.ListTypeProperty.SetValueAndForceNotify(type);
                   }
               });
           });
        }
    }
}
