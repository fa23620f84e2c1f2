/*
 * A staff member's profile, opened by a long press on the staff list (or after the gacha, where
 * fromGacha marks a new arrival).
 */
using UnityEngine;
using UnityEngine.UI;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    /// <summary>
    /// Text and image fields are filled only by ContentsUpdate; Start only logs the screen view.
    /// </summary>
    public class StaffDetail : TweenBaseObject<StaffDetail>
    {
        [SerializeField] RawImage _imgCharacter;
        [SerializeField] Text _txtName;
        [SerializeField] Text _txtLevel;
        [SerializeField] Text _txtRare;
        [SerializeField] Text _txtType;
        [SerializeField] GameObject _imgNew;

        protected override void Start()
        {
            base.Start();
            AnalyticsManager.ContentScreen("スタッフ詳細", "StaffDetail");
        }

        /// <summary>
        /// Sets all six fields on each call, so a detail reused for another staff member keeps
        /// nothing from the previous one.
        /// </summary>
        public void ContentsUpdate(CharactersRow charactersRow, bool fromGacha = false)
        {
            _imgCharacter.LoadingTexture("sprites/staff/characters", charactersRow.ID);
            _txtName.text = charactersRow.Name;
            // A staff member at max level reads "Max"; otherwise the current level is shown, e.g.
            // level 3 gives "Lv.3".
            _txtLevel.text = charactersRow.IsLevelMax() ? "Max" : string.Format("Lv.{0}", charactersRow.CurrentLevel());
            // One star per point of Rare: Rare 3 gives "★★★" and Rare 0 leaves the text empty.
            _txtRare.text = new string('★', charactersRow.Rare);
            _txtType.text = charactersRow.Type;
            // The default false hides the new mark, so it shows only when a caller passes
            // fromGacha as true.
            _imgNew.SetActive(fromGacha);
        }
    }
}
