/*
 * A popup panel for carrying save data to another device, in three styles: setting a backup
 * password, showing the issued code and password, and entering a code and password to restore. The
 * style lives in a reactive property. Its subscription lays out titles, fields and buttons, and
 * the Done handler reads the same property to choose between creating a backup, closing, or
 * restoring. A successful backup closes this panel and opens a second one in the completed style,
 * filled with the returned code. Server calls go through ApiManager, and outcomes are reported
 * through Dialog.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using JALRERA.Manager;
using JALRERA.Hostesses;
using JALRERA.Utility;
using UniRx;
using UniRx.Triggers;

namespace JALRERA.UI
{
    public class BackupSystemPanel : TweenBaseObject<BackupSystemPanel>
    {
        public enum Style {
            BackupPassSetting,
            BackupCompleted,
            Restoration
        }

        private const string TitleGameData = "セーブデータ引き継ぎ";
        private const string TitleSetting = "引き継ぎ設定";
        private const string DetailBackupCompleted = "セーブデータの引き継ぎ設定が完了しました\n" + "引き継ぎ先の端末にアプリをダウンロード後\n" + "タイトル画面の「データ引き継ぎ」から\n" + "引き継ぎコードとパスワードを入力してください";
        private const string DetailRestoration = "引き継ぎコードとパスワードを入力して下さい";
        private const string DoneTitleOk = "OK";
        private const string DoneTitleSetting = "設定";
        private const string DoneTitleDone = "決定";

        [SerializeField] Text _txtTitle;
        [SerializeField] Text _txtDetail;
        [SerializeField] InputField _inputCode;
        [SerializeField] InputField _inputPassword;
        [SerializeField] GameObject _warrningText;
        [SerializeField] GameObject _notesFrame;
        [SerializeField] Button _btnDone;
        [SerializeField] Text _txtDone;
        /// <summary>
        /// Drives both the layout in Start and the Done button's action; it is set only through
        /// ShowContentsAsObservable.
        /// </summary>
        private ReactiveProperty<Style> _styleProperty = new ReactiveProperty<Style>();

        public static IObservable<BackupSystemPanel> ShowContentsAsObservable(Style style)
        {
            // SetValueAndForceNotify notifies subscribers even when the style equals the current
            // value, as it can for the first enum value.
            return TweenBaseObject<BackupSystemPanel>.ShowContentsAsObservable(UIManager.DefaultRectTransform)
                .Do(panel => panel._styleProperty.SetValueAndForceNotify(style));
        }

        protected override void Start()
        {
            _styleProperty
                .Subscribe(style =>
                {
                    switch (style) {
                        case Style.BackupPassSetting:
                            _txtTitle.text = TitleSetting;
                            _txtDetail.gameObject.SetActive(false);
                            _inputCode.transform.parent.gameObject.SetActive(false);
                            _txtDone.text = DoneTitleSetting;

                            // Done is enabled only for passwords of 8 to 32 characters inclusive:
                            // 7 characters give false, 8 and 32 give true, and 33 give false.
                            _inputPassword.OnValueChangedAsObservable()
                                .Select(password => !(password.Length < 8 || 32 < password.Length))
                                .Subscribe(isAvailable => _btnDone.interactable = isAvailable);
                            break;
                        case Style.BackupCompleted:
                            _txtTitle.text = TitleSetting;
                            _txtDetail.text = DetailBackupCompleted;
                            // The completed style shows the issued code and password as read-only
                            // fields on a dark gray background, and it hides the close button,
                            // which leaves OK to close the panel.
                            _inputCode.readOnly = true;
                            _inputCode.textComponent.color = Color.white;
                            _inputCode.targetGraphic.color = new Color(0.3f, 0.3f, 0.3f);
                            _inputPassword.readOnly = true;
                            _inputPassword.textComponent.color = Color.white;
                            _inputPassword.targetGraphic.color = new Color(0.3f, 0.3f, 0.3f);
                            _warrningText.SetActive(false);
                            _notesFrame.SetActive(true);
                            _txtDone.text = DoneTitleOk;
                            _btnClose.gameObject.SetActive(false);
                            break;
                        case Style.Restoration:
                            // Restoration leaves both fields editable and changes only the texts.
                            _txtTitle.text = TitleGameData;
                            _txtDetail.text = DetailRestoration;
                            _txtDone.text = DoneTitleDone;
                            break;
                    }
                });

            _btnDone.OnClickAsObservable()
                .Subscribe(_ => {
                    switch (_styleProperty.Value) {
                        case Style.BackupPassSetting:
                            ApiManager.CreateBackupAsObservable(_inputPassword.text).Subscribe(responce => 
                            {
                                if (!responce.IsResultError) 
                                {
                                    // Copied before Dismiss so the new panel shows the password
                                    // typed here; the code comes from the response.
                                    var password = _inputPassword.text;
                                    Dismiss();
                                    BackupSystemPanel.ShowContentsAsObservable(Style.BackupCompleted)
                                        .Subscribe(panel => 
                                        {
                                            panel._inputCode.text = responce.BackupCode;
                                            panel._inputPassword.text = password;
                                        }
                                    );
                                    Debug.Log(responce.comment);
                                }
                                else
                                {
                                    // On error this panel stays open, so another password can be
                                    // tried.
                                    Dialog.OpenAsObservable(Dialog.Style.Confirm)
                                        .Subscribe(dialog => dialog.SetTitle("パスワードが設定できませんでした"));
                                }
                            });
                            break;
                        case Style.BackupCompleted:
                            Dismiss();
                            break;
                        case Style.Restoration:
                            ApiManager.RestorationBackupAsObservable(_inputCode.text, _inputPassword.text).Subscribe(responce =>
                            {
                                // Only success closes the panel. On failure it stays open with its
                                // inputs, and in both cases a dialog reports the outcome.
                                if (!responce.IsResultError) {
                                    Dismiss();
                                }

                                var detail = "セーブデータの引き継ぎに\n" + 
                                    (!responce.IsResultError ? "成功しました" : "失敗しました\n引き継ぎコードかパスワードに\n誤りがあります");
                                
                                Dialog.OpenAsObservable(DialogStyle.OK, detail).Subscribe();
                            });
                            break;
                    }
                });
        }
    }
}
