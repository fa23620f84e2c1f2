/*
 * A button in an action sheet whose sprite and title color follow its style: the Style setter
 * swaps the sprite and, for Cancel, copies the image tint onto the title, and the Color setter
 * keeps that link when the tint changes later.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.UI
{
    public class ActionSheetButton : ContentChildren<ActionSheetButton> 
    {
        [SerializeField] ButtonStyle _style;
        [SerializeField] Button _btnButton;
        [SerializeField] Image _imgButton;
        [SerializeField] Text _txtTitle;
        [SerializeField] List<Sprite> _buttonSprites;

        public enum ButtonStyle
        {
            Normal,
            Cancel
        }
        public ButtonStyle Style {
            get {
                return _style;
            }
            set {
                _style = value;
                // The enum value indexes the sprite list, so Normal takes entry 0 and Cancel entry
                // 1; the list needs both entries, in that order.
                _imgButton.sprite = _buttonSprites [(int)_style];
                if (_style == ButtonStyle.Cancel) {
                    _txtTitle.color = Color;
                }
            }
        }
        public Text TextTitle {
            get {
                return _txtTitle;
            }
        }
        public Color Color {
            get {
                return _imgButton.color;
            }
            set {
                _imgButton.color = value;
                if (_style == ButtonStyle.Cancel) {
                    _txtTitle.color = _imgButton.color;
                }
            }
        }
        public Button.ButtonClickedEvent OnClick{
            get{
                return _btnButton.onClick;
            }
        }
    }
}
