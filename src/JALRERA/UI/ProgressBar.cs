/*
 * The progress bar of a dialog: a detail text and a gauge whose width follows Progress (0 to 1).
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.UI
{
    public class ProgressBar : MonoBehaviour
    {
        [SerializeField] Text _txtDetail;
        [SerializeField] Image _imgGauge;

        float _progress;

        public string TextDetail
        {
            get { return _txtDetail.text; }
            set { _txtDetail.text = value; }
        }

        public float Progress
        {
            get { return _progress; }
            // The gauge is anchored at the left and stretched to the progress: 0.25 fills a
            // quarter of the bar.
            set
            {
                _progress = Mathf.Clamp01(value);
                _imgGauge.rectTransform.anchorMax = new Vector2(_progress, _imgGauge.rectTransform.anchorMax.y);
            }
        }
    }
}
