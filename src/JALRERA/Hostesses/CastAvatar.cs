/*
 * The Dress rows go into one container and the other three types into the accessory container.
 * Each row is bound to the ToggleGroup whose index equals its AvatarType value. Writing the
 * toggles into AvatarData is done in DoOnSubscribe, which runs when Subscribe() is called on the
 * save stream. On completion the screen shows a dialog and re-notifies CastsRow so the rows are
 * rebuilt. The shop button opens the shop in avatar mode, and its close handler also re-notifies
 * CastsRow.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Network;
using Network.IO;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    /// <summary>
    /// Outfit screen with one toggle group per AvatarType; pressing change writes the chosen IDs
    /// into the cast's AvatarData and then saves.
    /// </summary>
    public class CastAvatar : BaseListContents<CastAvatar>
    {
        [SerializeField]
        private Image _imgBackground;
        [SerializeField]
        private Button _btnShop;
        [SerializeField]
        private Button _btnChange;
        [Header("AvatarListContents")]
        [SerializeField]
        private RectTransform _rectDressParent;
        [SerializeField]
        private RectTransform _rectAccessoryParent;
        /// <summary>
        /// This list is indexed by (int)AvatarType, so it needs one group per enum member in the
        /// order Dress, Necklace, Wrist, Tiara.
        /// </summary>
        [SerializeField]
        private List<ToggleGroup> _toggleGroups;

        public enum AvatarType
        {
            Dress,
            Necklace,
            Wrist,
            Tiara
        }

        public ReactiveProperty<CastsRow> CastsRow;

        protected override void Start()
        {
            base.Start();
            AnalyticsManager.ContentScreen("キャストアバター", "CastAvatar");

            _btnShop
                .OnClickAsObservable()
                .Where(_ => IsShown)
                .Subscribe(_ => {
                    AnalyticsManager.SelectContent("ボタン", "プレゼントショップ");
                    SoundManager.PlaySE("OK");
                    TweenBaseObject<ShopList>.ShowContentsAsObservable(null)
                        .Subscribe(list => {
                            list.CastsRow = CastsRow;
                            list.ShopListType.SetValueAndForceNotify(ShopList.ShopType.Avater);
                            // Re-sending the same value forces the CastsRow subscription to
                            // rebuild, so avatars bought in the shop show up.
                            list.OnCloseComplete += () => { CastsRow.SetValueAndForceNotify(CastsRow.Value); };
                        });
                });

            _btnChange
                .OnClickAsObservable()
                .Where(_ => IsShown)
                .Subscribe(_ =>
                {
                    AnalyticsManager.SelectContent("ボタン", "アバター反映");
                    SoundManager.PlaySE("OK");
                    DataManager
                        .SaveAsObservable(MultiIoOptionTarget.Firebase)
                        .DoOnSubscribe(() => {
                            var avatarTypes = new List<AvatarType>((AvatarType[])Enum.GetValues(typeof(AvatarType)));
                            avatarTypes.ForEach(type => {
                                var group = _toggleGroups[(int)type];
                                // If no toggle in a group is on, an empty string is stored. For
                                // example, with no necklace chosen, AvatarData["Necklace"] becomes
                                // "".
                                var castAvatarId = string.Empty;

                                var toggle = group.ActiveToggles().FirstOrDefault();
                                if (toggle != null)
                                {
                                    castAvatarId = toggle.GetComponentInParent<CastAvatarRow>().AvatarID;
                                }

                                // The "G" format gives the enum member name, so AvatarType.Wrist
                                // writes the key "Wrist".
                                Casts.GetData(CastsRow.Value.ID).AvatarData[type.ToString("G")] = castAvatarId;
                            });
                        })
                        .DoOnCompleted(() => {
                            Dialog.Open(DialogStyle.OK, "アバターを変更しました！", null, null);

                            // Re-notifying rebuilds the rows, so the wearing icons and dress locks
                            // reflect the saved choice.
                            CastsRow.SetValueAndForceNotify(CastsRow.Value);
                        })
                        .Subscribe();
                });

            CastsRow
                .Where(a => a != null)
                .Subscribe(castsRow =>
                {
                    // Viewの更新をここで!
                    _imgBackground.LoadingTexture("sprites/casts/panelbackground", castsRow.ID);

                    _rectDressParent.RemoveChildrens();
                    _rectAccessoryParent.RemoveChildrens();

                    var avatarTypes = new List<AvatarType>((AvatarType[])Enum.GetValues(typeof(AvatarType)));
                    avatarTypes.ForEach(type => {
                        // Only Dress uses the dress container; Necklace, Wrist and Tiara share the
                        // accessory container.
                        var contentsParent = (type == AvatarType.Dress) ? _rectDressParent : _rectAccessoryParent;
                        CastAvatars.ReleasedRows(castsRow.ID, type.ToString("G"))
                            .ForEach(avatar => {
                                CastAvatarRow.CreateAsObservable(castsRow, avatar)
                                    .Subscribe(row => {
                                        // Rows of one type share a ToggleGroup, so switching one
                                        // on turns the others of that type off.
                                        row.ToggleGroup = _toggleGroups[(int) type];
                                        SetScrollContents(row, contentsParent);
                                    });
                            });
                    });
                })
                .AddTo(this);
        }
    }
}
