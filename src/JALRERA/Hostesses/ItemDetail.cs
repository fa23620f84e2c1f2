/*
 * Shows a confirmation panel for using one item and carries out the use when Yes is pressed.
 * ContentsUpdate must run first: it stores the item, plus the staff or cast row that TimeSmooth or
 * BoysMediator needs, and fills in the need and hold counts. The Yes handler consumes the item
 * through Use. Then, depending on the item kind, it closes the panel and raises OnUseItemComplete,
 * saves a ticket recovery, or plays the TimeSmooth effect. A failed use shows the empty-item
 * dialog and then the item shop.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;
using UniRx;
using UniRx.Triggers;
using Network.IO;

namespace JALRERA.Hostesses
{
    public class ItemDetail : TweenBaseObject<ItemDetail>
    {
        [Header("Base Contents")]
        [SerializeField] Text _txtTitle = null;
        [SerializeField] Text _txtName = null;
        [SerializeField] Text _txtDescription = null;
        [SerializeField] RawImage _imgNeedIcon = null;
        [SerializeField] Text _txtNeedValue = null;
        [SerializeField] RawImage _imgHoldIcon = null;
        [SerializeField] Text _txtHoldValue = null;
        [SerializeField] Button _btnYes = null;

        [Header("TimeSmooth Contents")]
        [SerializeField] Animator _timeSmooth = null;

        [Header("BoysMediator Contents")]
        [SerializeField] GameObject _frameCastChange = null;
        [SerializeField] Text _txtPrevCast = null;
        [SerializeField] Text _txtNextCast = null;

        /// <summary>
        /// Set by ContentsUpdate and read by the Yes filter to decide whether a press can go ahead.
        /// </summary>
        private ItemsRow _itemsRow = null;
        private StaffListRow _staffListRow = null;
        private CastsRow _castsRow = null;

        /// <summary>
        /// Starts with an empty handler, so it can be invoked without a null check even when
        /// nothing has subscribed.
        /// </summary>
        public event Action OnUseItemComplete = () => { };

        public void ContentsUpdate(ItemsRow itemsRow, StaffListRow staffListRow = null, CastsRow castsRow = null)
        {
            this._itemsRow = itemsRow;

            this._imgNeedIcon.LoadingTexture("sprites/items", this._itemsRow.ID);
            this._imgHoldIcon.LoadingTexture("sprites/items", this._itemsRow.ID);
            this._txtName.text = string.Format("「{0}」", this._itemsRow.Name);
            this._txtDescription.text = string.Format("{0}\n利用しますか？", this._itemsRow.UseDescription);
            this._txtHoldValue.text = string.Format("{0}", this._itemsRow.Count().Numbers());

            // Most items cost one per use. Only TimeSmooth overrides this below, with the count
            // its staff row needs.
            this._txtNeedValue.text = "1";

            switch (this._itemsRow.GetItemID())
            {
                case ItemID.TimeSmooth:
                    // For TimeSmooth, staffListRow must be non-null because it is read right away.
                    this._staffListRow = staffListRow;
                    this._txtNeedValue.text = string.Format("{0}",
                        this._staffListRow.CharactersRow.Value.Workings().NeedItemCount().Numbers());
                    break;

                case ItemID.BoysMediator:
                    this._castsRow = castsRow;
                    this._frameCastChange.SetActive(true);
                    // Shows the currently selected cast and the cast the item will switch to.
                    this._txtPrevCast.text = string.Format("指名中   {0}", Casts.CurrentRow().Name);
                    this._txtNextCast.text = string.Format("{0}  に変更", this._castsRow.Name);
                    break;

                case ItemID.CabaretClubTicket:
                    this._txtName.resizeTextMaxSize = 70;
                    this._txtName.fontSize = 70;
                    this._txtName.color = Color.yellow;
                    break;
            }
        }

        protected override void Start()
        {
            base.Start();

            AnalyticsManager.ContentScreen("アイテム使用確認", "ItemDetail");

            // Drops presses before ContentsUpdate has run, and for TimeSmooth or BoysMediator
            // until their extra row is set. Other items pass once an item is stored.
            this._btnYes.OnClickAsObservable()
                .Where(_ =>
                {
                    if (this._itemsRow == null)
                    {
                        return false;
                    }

                    switch (this._itemsRow.GetItemID())
                    {
                        case ItemID.TimeSmooth:
                            return this._staffListRow != null;
                        case ItemID.BoysMediator:
                            return this._castsRow != null;
                    }

                    return true;
                })
                .Subscribe(_ =>
                {
                    AnalyticsManager.SelectContent("ボタン", this._itemsRow.Name);
                    SoundManager.PlaySE("OK");

                    var itemId = this._itemsRow.GetItemID();
                    // TimeSmooth spends as many items as the staff's workings need, so a need of 3
                    // calls Use(3). Every other item spends one.
                    var useCount = itemId == ItemID.TimeSmooth
                        ? this._staffListRow.CharactersRow.Value.Workings().NeedItemCount()
                        : 1;

                    // BoysMediator checks the held count itself and asks for confirmation first.
                    // The item is used only after the confirm dialog completes, and the panel
                    // closes with the completion event only if Use succeeds.
                    if (itemId == ItemID.BoysMediator)
                    {
                        if (0 < this._itemsRow.Count())
                        {
                            Dialog.OpenAsObservable(Dialog.Style.ItemUse_BoysMediator)
                                .DoOnCompleted(() =>
                                {
                                    if (this._itemsRow.Use(useCount))
                                    {
                                        Close(() =>
                                        {
                                            this.OnUseItemComplete();
                                        });
                                    }
                                })
                                .Subscribe();
                        }
                        else
                        {
                            // Concat shows the item shop only after the empty dialog completes,
                            // and the panel is dismissed once the combined sequence completes.
                            Dialog.OpenAsObservable(Dialog.Style.ItemEmpty)
                                .AsUnitObservable()
                                .Concat(ItemList.ShowContentsAsObservable().AsUnitObservable())
                                .DoOnCompleted(() => Dismiss())
                                .Subscribe();
                        }

                    }
                    else
                    {
                        // Other items are consumed before any effect, and a false result leads to
                        // the empty-item path.
                        if (this._itemsRow.Use(useCount))
                        {
                            switch (itemId)
                            {
                                case ItemID.TicketRecovery:
                                    Close(() =>
                                    {
                                        this.OnUseItemComplete();
                                    });
                                    // The recovery is applied to the save data and then saved to
                                    // Firebase. The result dialog opens only when saving
                                    // completes, and closing it dismisses the panel.
                                    DataManager.SaveData.RecoveryTicket();
                                    DataManager.SaveAsObservable(MultiIoOptionTarget.Firebase)
                                        .DoOnCompleted(() =>
                                        {

                                            Dialog.Open(DialogStyle.OK, "「キャバクラチケット」を\n全回復しました！", null, (obj) =>
                                            {
                                                this.Dismiss();
                                            });
                                        }).Subscribe();
                                    break;

                                case ItemID.TimeSmooth:
                                    SoundManager.PlaySE("ItemTimeSmooth", 0.5f);
                                    this._timeSmooth.gameObject.SetActive(true);
                                    // Re-resolves each particle renderer's shader by name with
                                    // Shader.Find before the effect plays.
                                    this._timeSmooth.GetComponentsInChildren<ParticleSystem>()
                                        .ToObservable()
                                        .Select(ps
                                            => ps.GetComponent<Renderer>()).Subscribe(
                                                renderer => { renderer.material.shader = Shader.Find(renderer.material.shader.name); }
                                                );
                                    // Dismissing is left to the callback handed to the staff row
                                    // rather than done here.
                                    this._staffListRow.OnUseTimeSmoth(() => this.Dismiss());
                                    break;

                                case ItemID.SlotAutoPlay:
                                case ItemID.CabaretClubTicket:
                                    // These items need no extra step: the panel closes and
                                    // OnUseItemComplete fires from Close's callback.
                                    Close(() =>
                                    {
                                        this.OnUseItemComplete();
                                    });
                                    break;
                            }
                        }
                        else
                        {
                            Dialog.OpenAsObservable(Dialog.Style.ItemEmpty)
                                .AsUnitObservable()
                                .Concat(ItemList.ShowContentsAsObservable().AsUnitObservable())
                                .DoOnCompleted(() => Dismiss())
                                .Subscribe();
                        }
                    }
                });

        }
    }
}
