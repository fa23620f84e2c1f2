using System;
using UnityEngine;
using UnityEngine.UI;
using JALRERA.Manager;
using JALRERA.Utility;

namespace JALRERA.UI
{
    /// <summary>
    /// Icon button for a bar, whose sprite name comes from the IconType name.
    /// </summary>
    public class BarButtonItem : ContentChildren<BarButtonItem>
    {
        [SerializeField] Button _barButton;
        [SerializeField] Image _imgButton;
        IconType _buttonType;
        Action _onClick;

        public enum IconType
        {
            Menu,
            Back,
            Cancel,
            No,
            Notice,
            Mail,
            FriendInvite,
            Save,
            Share,
            Edit,
            Message,
            Join,
            Delete,
            Feeling
        }

        public IconType ButtonType
        {
            set
            {
                _buttonType = value;
                _imgButton.enabled = true;
                // The "G" format gives the enum member name, for example Mail becomes "Mail",
                // which must match a sprite in sprites/icons/system.
                _imgButton.LoadingTexture("sprites/icons/system", _buttonType.ToString("G"));
            }
            get { return _buttonType; }
        }

        public Action OnClick
        {
            set { 
                _onClick = value;
                // A listener is added on every set; each one calls the latest _onClick, so setting
                // it n times runs it n times per click.
                _barButton.onClick.AddListener (() => {
                    if (_onClick != null) _onClick ();
                });
            }
            get { return _onClick; }
        }
    }
}
