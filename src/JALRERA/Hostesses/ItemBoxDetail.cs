/*
 * Fills one detail panel for an item-box entry of three kinds: item, present or avatar. Setting
 * ItemsRow, PresentsRow or AvatarsRow redraws the name, description, icon, colored background and
 * usage text for that kind. Each handler writes the same widgets, so the property set most
 * recently decides what shows. Only the avatar kind turns on the cast icon, and the other two hide
 * it.
 */
using JALRERA.UI;
using JALRERA.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.Hostesses {
    /// <summary>
    /// アイテムボックスリストビュー
    /// </summary>
    public class ItemBoxDetail : TweenBaseObject<ItemBoxDetail> {
        [SerializeField]
        private Image _imgIconBackground = null;

        [SerializeField]
        private RawImage _imgIcon = null;

        [SerializeField]
        private RawImage _imgCastIcon = null;

        [SerializeField]
        private Text _txtName = null;

        [SerializeField]
        private Text _txtDescription = null;

        [SerializeField]
        private Text _txtHowToUse = null;

        /// <summary>
        /// Folder of the colored icon backgrounds: items use Blue, presents Green and avatars Pink.
        /// </summary>
        internal const string BackgroundPath = "sprites/utility/colorbackground";

        /// <summary>
        /// アイテムの情報
        /// </summary>        
        public readonly ReactiveProperty<ItemsRow> ItemsRow = new ReactiveProperty<ItemsRow>();

        /// <summary>
        /// プレゼントの情報
        /// </summary>        
        public readonly ReactiveProperty<PresentsRow> PresentsRow = new ReactiveProperty<PresentsRow>();

        /// <summary>
        /// アバターの情報
        /// </summary>        
        public readonly ReactiveProperty<ItemBoxList.AvatarData> AvatarsRow = new ReactiveProperty<ItemBoxList.AvatarData>();

        protected override void Start() {
            base.Start();

            // アイテム
            ItemsRow.Where(row => row != null).Subscribe(row => {
                // Reached only for non-null rows, so clearing the property leaves the panel as it
                // was.
                _imgCastIcon.gameObject.SetActive(false);

                _txtName.text = row.Name;
                _txtDescription.text = row.Description;
                _imgIconBackground.LoadingTexture(BackgroundPath, "Blue");
                _imgIcon.LoadingTexture("sprites/items", row.ID);

                // The item's BoxDescription fills the {0} slot below the item usage heading.
                _txtHowToUse.text = string.Format("【 使い方 / アイテム 】\n{0}", row.BoxDescription);
            });

            // プレゼント
            PresentsRow.Where(row => row != null).Subscribe(row => {
                _imgCastIcon.gameObject.SetActive(false);

                _txtName.text = row.Name;
                _txtDescription.text = row.Description;
                _imgIconBackground.LoadingTexture(BackgroundPath, "Green");
                _imgIcon.LoadingTexture("sprites/presents", row.ID);

                // Presents always show the same fixed usage text.
                _txtHowToUse.text = "【 使い方 / プレゼントアイテム 】\nキャバクラ店内でプレゼントできます";
            });

            // アバター
            AvatarsRow.Where(row => !row.IsEmpty()).Subscribe(row => {
                // Avatar data is filtered by IsEmpty() rather than by null.
                _imgCastIcon.gameObject.SetActive(true);

                CastAvatarsRow castAvatarsRow = row.Avatar;
                PresentsRow presentsRow = castAvatarsRow.PresentsRow();
                // A default avatar is the cast's regular dress. Its name is fixed to いつものドレス and
                // its icon comes from sprites/casts/avatar/ plus the lowercased type. Other
                // avatars use the present's name and the presents folder. The description comes
                // from the linked present in both cases.
                bool isDefault = castAvatarsRow.IsDefault();

                _imgIconBackground.LoadingTexture(BackgroundPath, "Pink");
                _txtName.text = isDefault ? "いつものドレス" : presentsRow.Name;
                _txtDescription.text = presentsRow.Description;
                _imgCastIcon.LoadingTexture("sprites/casts/boxicon", row.CastId);

                string path = string.Format("sprites/{0}", isDefault ? ("casts/avatar/" + castAvatarsRow.TypeToLower()) : "presents");
                _imgIcon.LoadingTexture(path, presentsRow.ID);

                // isReleased() picks the given-already text, which points to the cast's profile
                // for changing outfits, or the not-yet-given text, which limits the gift to that
                // cast. Every {0} is replaced by the cast's name from Casts.
                string directions = "【 使い方 / アバターアイテム 】\n" + (row.isReleased() ? "プレゼント済みのアイテムです\n{0}のプロフィール画面から\n衣装を変更できます" : "キャバクラ店内でプレゼントできます\n※{0}専用のプレゼントです\n　{0}以外にはプレゼントできません");
                _txtHowToUse.text = string.Format(directions, Casts.GetRow(row.CastId).Name);
            });
        }
    }
}
