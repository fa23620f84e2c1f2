/*
 * One selectable avatar item in the outfit screen. CreateAsObservable fills the private CastAvatar
 * property. Its subscription loads the image and sets the toggle to whether the cast is currently
 * wearing the item. The isContentsReseted flag silences sounds while state is set from data rather
 * than by the user. A dress toggle is made non-interactable while on, so one dress stays chosen.
 * Accessories can be switched off, and a cancel sound plays when that leaves their group empty.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Network;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    public class CastAvatarRow : ContentChildren<CastAvatarRow>
    {
        [SerializeField]
        private Toggle _toggleContents;
        [SerializeField]
        private RawImage _imgAvatar;
        [SerializeField]
        private Text _txtSelected;
        [SerializeField]
        private GameObject _isWearingIcon;
        private readonly ReactiveProperty<CastAvatarData> CastAvatar
            = new ReactiveProperty<CastAvatarData>();

        private class CastAvatarData
        {
            public CastsRow CastsRow;
            public CastAvatarsRow CastAvatarsRow;
            /// <summary>
            /// Dress detection is a literal comparison of Type against "Dress".
            /// </summary>
            public bool IsDress()
            {
                return CastAvatarsRow.Type == "Dress";
            }
        }

        public UnityEngine.UI.ToggleGroup ToggleGroup
        {
            set { _toggleContents.group = value; }
        }

        public string AvatarID
        {
            // This dereferences CastAvatar.Value, so it can only be read after CreateAsObservable
            // has set the data.
            get { return CastAvatar.Value.CastAvatarsRow.ID; }
        }

        public static IObservable<CastAvatarRow> CreateAsObservable(CastsRow castsRow, CastAvatarsRow castAvararsRow)
        {
            return ContentChildren<CastAvatarRow>.CreateAsObservable()
                .Do(row => {
                    row.CastAvatar.SetValueAndForceNotify(new CastAvatarData()
                    {
                        CastsRow = castsRow,
                        CastAvatarsRow = castAvararsRow
                    });
                });
        }

        void Start()
        {
            targetObject = gameObject;
            var isContentsReseted = true;

            _toggleContents
                .OnValueChangedAsObservable()
                .Skip(1)
                .Where(_ => null != CastAvatar.Value)
                .Subscribe(isOn => {
                    if (isOn)
                    {
                        var present = CastAvatar.Value.CastAvatarsRow.PresentsRow();
                        // Analytics gets the present's name when PresentsRow finds one, and
                        // otherwise the raw PresentID.
                        AnalyticsManager.SelectContent("ラジオボタン", present != null ? present.Name : CastAvatar.Value.CastAvatarsRow.PresentID);
                    }

                    _txtSelected.enabled = isOn;

                    if (CastAvatar.Value.IsDress())
                    {
                        // A dress that is on cannot be clicked off. It turns off only when the
                        // group switches it off because another dress was chosen.
                        _toggleContents.interactable = !isOn;
                        if (!isContentsReseted && isOn)
                        {
                            SoundManager.PlaySE("Select");
                        }
                    }
                    else
                    {
                        if (!isContentsReseted)
                        {
                            if (isOn)
                            {
                                SoundManager.PlaySE("Select");
                            }
                            else if (_toggleContents.group.ActiveToggles().FirstOrDefault() == null)
                            {
                                SoundManager.PlaySE("Cancel");
                            }
                        }
                    }
                });

            selectedObserver
                .Subscribe(_ => {
                    // Selection flips the toggle only when it is interactable, so a worn dress
                    // cannot be deselected this way either.
                    if (_toggleContents.interactable)
                    {
                        _toggleContents.isOn = !_toggleContents.isOn;
                    }
                });

            CastAvatar
                .Where(a => null != a)
                .Subscribe(castAvatarData =>
                {
                    // The flag stays true while the toggle is set from data, so the change events
                    // this causes play no sound.
                    isContentsReseted = true;
                    _imgAvatar.LoadingTexture(
                        string.Format(
                            "sprites/{0}", castAvatarData.CastAvatarsRow.IsDefault() ? "casts/avatar/" + castAvatarData.CastAvatarsRow.TypeToLower() : "presents"), 
                        castAvatarData.CastAvatarsRow.PresentID);

                    var isWearing = castAvatarData.CastAvatarsRow.IsSelectedAvatar(castAvatarData.CastsRow.ID);
                    _isWearingIcon.SetActive(isWearing);
                    _toggleContents.isOn = isWearing;
                    _txtSelected.enabled = isWearing;

                    if (CastAvatar.Value.IsDress())
                    {
                        _toggleContents.interactable = !isWearing;
                    }
                    // From here on, toggle changes count as user actions and may play sounds.
                    isContentsReseted = false;
                });
        }
    }
}
