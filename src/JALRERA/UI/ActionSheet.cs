/*
 * Builds and animates a sheet of buttons. Create instantiates the prefab from UIManager and wires
 * the cancel button to Dismiss, and AddButton adds buttons that also dismiss the sheet. Show
 * registers the sheet with UIManager and slides the frame up from below. Buttons stay disabled
 * while the sheet moves; iTween then calls OnShowComplete to enable them, or OnDismissComplete to
 * remove and destroy the sheet through UIManager.
 */
using JALRERA.Manager;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.UI
{
    public class ActionSheet : ContentChildren<ActionSheet>
    {
        #region members
        [SerializeField, Header("Commons")]
        ActionSheet.SheetStyle _style;
        [SerializeField]
        RawImage _imgBackground;
        [SerializeField]
        GameObject _actionSheetFrame;
        [SerializeField]
        Text _txtTitle;
        [SerializeField]
        GameObject _lineSpacer;
        [SerializeField]
        RectTransform _actionSheetButtonsParent;
        [SerializeField]
        ActionSheetButton _cancelButton;
        [SerializeField]
        GameObject _prefabActionSheetButton;

        List<ActionSheetButton> _actionSheetButtons = new List<ActionSheetButton>();
        #endregion members

        #region accessor
        public Text TextTitle { get { return _txtTitle; } }
        public ActionSheet.SheetStyle Style { get { return _style; } set { _style = value; } }
        public ActionSheetButton CancelButton { get { return _cancelButton; } }
        #endregion accessor

        #region static methods
        /// <summary>
        /// The returned sheet is not yet parented or visible; the caller adds buttons and then
        /// calls Show.
        /// </summary>
        public static ActionSheet Create(ActionSheet.SheetStyle style = ActionSheet.SheetStyle.Normal, string title = "")
        {
            var prefabInstance = Instantiate<GameObject>(UIManager.ActionSheetPrefab);
            var action = prefabInstance.GetComponent<ActionSheet>();

            action.TextTitle.text = title;
            action.Style = style;
            action.CancelButton.OnClick.AddListener(action.Dismiss);

            return action;
        }
        #endregion static methods

        #region public methods
        public void Show()
        {
            UIManager.ShowActionSheet(this);

            //ボタン操作を無効化
            this.EnableSetChildrens<ActionSheetButton>(false);

            //imgSheetを下から出す
            var height = _actionSheetFrame.GetComponent<RectTransform>().sizeDelta.y;
            // MoveFrom starts the frame one frame-height lower and animates it back to its
            // laid-out position. iTween invokes the oncomplete method by name on this GameObject,
            // so the name must match OnShowComplete.
            iTween.MoveFrom(_actionSheetFrame, iTween.Hash("y", -height, "time", 0.5f, "easetype", iTween.EaseType.easeOutBack, "oncomplete", "OnShowComplete", "oncompletetarget", gameObject));
        }

        public void Dismiss()
        {
            //ボタン操作を無効化
            this.EnableSetChildrens<ActionSheetButton>(false);

            //ラインボタンがアニメーション中かもしれないので、強制停止する
            if (_actionSheetFrame.GetComponent<iTween>())
            {
                // A slide-in that is still running would otherwise keep moving the frame while the
                // hide tween plays.
                _actionSheetFrame.GetComponent<iTween>().enabled = false;
            }

            //imgSheetを下に隠す
            var height = _actionSheetFrame.GetComponent<RectTransform>().sizeDelta.y;
            // Slides out faster than it slides in (0.4 s against 0.5 s). OnDismissComplete then
            // removes the sheet from UIManager and destroys it.
            iTween.MoveTo(_actionSheetFrame, iTween.Hash("y", -height, "time", 0.4f, "easetype", iTween.EaseType.easeInQuint, "oncomplete", "OnDismissComplete", "oncompletetarget", gameObject));
        }
        #endregion public methods

        #region instance methods
        public ActionSheetButton AddButton(string title, Color color, Action onClick = null, ActionSheetButton.ButtonStyle style = ActionSheetButton.ButtonStyle.Normal)
        {
            var button = Instantiate<GameObject>(_prefabActionSheetButton).GetComponent<ActionSheetButton>();

            button.TextTitle.text = title;
            button.Color = color;
            // The Dismiss listener is added before the caller's action, so on a click the
            // slide-out starts first and the action runs in the same click.
            button.OnClick.AddListener(this.Dismiss);
            if (onClick != null)
            {
                button.OnClick.AddListener(onClick.Invoke);
            }
            button.Style = style;

            button.SetParent(_actionSheetButtonsParent);
            _actionSheetButtons.Add(button);

            return button;
        }

        public void HideCancelButton(bool isHidded)
        {
            _cancelButton.gameObject.SetActive(!isHidded);
        }

        public void OnShowComplete()
        {
            this.EnableSetChildrens<ActionSheetButton>(true);
        }

        public void OnDismissComplete()
        {
            UIManager.DismissActionSheet(this);
        }
        #endregion instance methods

        public enum SheetStyle
        {
            Normal
        }
    }
}
