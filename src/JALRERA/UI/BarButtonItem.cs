/*
 * A navigation-bar button whose icon is chosen by an enum value and whose click runs a single
 * replaceable action.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using JALRERA.Manager;
using JALRERA.Utility;

namespace JALRERA.UI
{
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
                // The "G" format gives the member name, so IconType.Mail requests the image "Mail"
                // from "sprites/icons/system"; the image is enabled first so the loaded texture
                // can show.
                _imgButton.LoadingTexture("sprites/icons/system", _buttonType.ToString("G"));
            }
            get { return _buttonType; }
        }

        public Action OnClick
        {
            set { 
                _onClick = value;
                // The listener replaces the one an earlier set added, so a click runs the latest
                // _onClick once.
                _barButton.onClick.RemoveAllListeners ();
                _barButton.onClick.AddListener (() => {
                    // The listener reads the field at click time and skips a null action, so
                    // setting OnClick to null leaves a click doing nothing.
                    if (_onClick != null) _onClick ();
                });
            }
            get { return _onClick; }
        }
    }
}
