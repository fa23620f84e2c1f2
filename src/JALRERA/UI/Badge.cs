/*
 * A count badge that hides itself whenever its text is null or empty and shows otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.UI
{
    public class Badge : ContentChildren<Badge>
    {
        [SerializeField] Outline _outline;
        [SerializeField] Text _txtValue;
        [SerializeField] string _value;

        public string Value {
            get {
                return _value;
            }
            set {
                _value = value;
                _txtValue.text = _value;
                gameObject.SetActive(!string.IsNullOrEmpty(_value));
            }
        }

        public void SetBadgeCount(int value = 0)
        {
            // Zero or negative counts, including the default argument, clear the text and so hide
            // the badge.
            if (value > 0) {
                Value = Utility.Extensions.Numbers(value);
            } else {
                Value = string.Empty;
            }
        }

        public void SetColor(Color color)
        {
            // The outline is optional; the text color is set either way.
            if (_outline != null) {
                _outline.effectColor = color;
            }
            _txtValue.color = color;
        }
    }
}
