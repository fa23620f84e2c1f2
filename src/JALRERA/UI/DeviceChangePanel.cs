/*
 * Panel for moving save data between devices, either with a passcode or with a LINE account. Its
 * texts and actions depend on IsLoginMethod: in the Initialize scene they restore data, and in any
 * other scene they back it up. Start fills in the explanation texts, points the help buttons at
 * URLs and sends the passcode button to BackupSystemPanel. The LINE button first opens a
 * network-connection dialog. It then installs the plugin's success and error callbacks and calls
 * Login. On success the LINE userId goes to the matching ApiManager call, and a result dialog
 * follows.
 */
using System;
using Com.Suriyun.LinePlugin;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using JALRERA.Utility;
using JALRERA.Manager;

namespace JALRERA.UI
{
  public class DeviceChangePanel : TweenBaseObject<DeviceChangePanel>
  {
    /// <summary>
    /// The two LOGIN texts are shown in the Initialize scene and the two BACKUP texts in other
    /// scenes. The color tags work as Unity rich text.
    /// </summary>
    private const string DETAIL_LOGIN_PASSCODE = "引き継ぎコードとパスワードを利用して\nセーブデータの引き継ぎを行う場合は\n<color=#009>[引き継ぎ設定]</color>から設定を行ってください";
    private const string DETAIL_LOGIN_LINE = "LINEアカウントを利用して\nセーブデータの引き継ぎを行う場合は\n<color=#090>[LINEログイン]</color>からログインしてください\n※LINEが開きますので同意をお願い致します";
    private const string DETAIL_BACKUP_PASSCODE = "<color=#009>[引き継ぎ設定]</color>を行うことで機種変更時に\nセーブデータを引き継ぐことが可能です\n※引き継ぎコードとパスワードを利用して\n　セーブデータの引き継ぎ設定を行います";
    private const string DETAIL_BACKUP_LINE = "<color=#090>[LINEログイン]</color>を行うことで機種変更時に\nセーブデータを引き継ぐことが可能です\n同じLINEアカウントでログインすることで\nセーブデータを引き継ぐことが可能です\n※LINEが開きますので同意をお願い致します";

    [SerializeField] Text _txtLINEDetail = default;
    [SerializeField] Button _btnLINELogin = default;
    [SerializeField] Text _txtLINEButton = default;
    [SerializeField] Button _btnLINEHelp = default;

    [SerializeField] Text _txtPassCodeDetail = default;
    [SerializeField] Button _btnPassCode = default;
    [SerializeField] Button _btnPassCodeHelp = default;

    // バックアップ、引き継ぎ共用メソッド
    static bool IsLoginMethod => UIManager.CurrentSceneName == SceneName.Initialize; // Initializeのときはログイン、それ以外はバックアップになる

    // LINE
    [HeaderAttribute("LINE")]
    [SerializeField] UnityLinePlugin _linePlugin = default;

    protected override void Start()
    {
      // The base start-up runs before this panel wires its own controls.
      base.Start();

      // 引き継ぎコードの説明文追加
      _txtPassCodeDetail.text = (IsLoginMethod) ? DETAIL_LOGIN_PASSCODE : DETAIL_BACKUP_PASSCODE;
      // 引き継ぎコードへのヘルプ
      _btnPassCodeHelp.OnClickAsObservable().Subscribe(_ =>
      {
        Application.OpenURL(AppSettings.Url.AppPasscodehelp);
      });
      // 引き継ぎコードパネルを開く
      _btnPassCode.OnClickAsObservable().Subscribe(_ =>
      {
        // This panel is closed before the passcode panel opens, in restore or backup-setting
        // style.
        Dismiss();
        SoundManager.PlaySE("OK");
        BackupSystemPanel.ShowContentsAsObservable(IsLoginMethod ? BackupSystemPanel.Style.Restoration : BackupSystemPanel.Style.BackupPassSetting).Subscribe();
      });

      // LINEについて
      _linePlugin.Init();
      // LINEの説明文追加
      _txtLINEDetail.text = (IsLoginMethod) ? DETAIL_LOGIN_LINE : DETAIL_BACKUP_LINE;
      // The label changes only when the config already records a LINE link; otherwise it keeps its
      // scene-set text.
      if (AppSettings.Config.IsLineLoggingIn) _txtLINEButton.text = "連携済み";
      // LINEへのヘルプ
      _btnLINEHelp.OnClickAsObservable().Subscribe(_ =>
      {
        Application.OpenURL(AppSettings.Url.AppLinehelp);
      });
      // LINEログインボタン押下
      _btnLINELogin.OnClickAsObservable().Subscribe(_ =>
      {
        SoundManager.PlaySE("OK");
        Dialog.OpenAsObservable(Dialog.Style.NetworkConnection).Subscribe(dialog =>
        {
          // Both callbacks are assigned inside the dialog subscription so they can close that
          // dialog. Each click assigns them again, replacing the earlier handlers.
          _linePlugin.onLoginSuccess = login =>
          {
            Dismiss();
            // The scene is checked again when login succeeds, which picks between the backup and
            // restore API calls.
            var method = IsLoginMethod ? AppSettings.LINE.Method.Restoration : AppSettings.LINE.Method.Backup;
            Debug.Log("Login Success userId: " + login.profile.userId);
            dialog.Dismiss();
            // API通信でバックアップ処理かデータ引き継ぎ処理を行う
            switch (method)
            {
              case AppSettings.LINE.Method.Backup: // バックアップ処理
                ApiManager.LINELoginBackupAsObservable(login.profile.userId).Subscribe(result =>
                {
                  // The linked flag is set only on success; a failed call leaves it as it was.
                  if (result.IsSuccess)
                  {
                    AppSettings.Config.IsLineLoggingIn = true;
                  }
                  // The message has a fixed prefix and a success or failure ending taken from
                  // result.IsSuccess.
                  string msg = "セーブデータの引き継ぎ設定に\n" + (result.IsSuccess ? "成功しました" : "失敗しました");
                  Dialog.OpenAsObservable(DialogStyle.OK, msg).Subscribe();
                });
                break;

              case AppSettings.LINE.Method.Restoration: // データ引き継ぎ処理
                // This sends the LINE userId to the server to restore save data, unlike the backup
                // call above.
                ApiManager.LINELoginRestorationAsObservable(login.profile.userId).Subscribe(result =>
                {
                  if (result.IsSuccess)
                  {
                    AppSettings.Config.IsLineLoggingIn = true;
                  }
                  string msg = "セーブデータの引き継ぎに\n" + (result.IsSuccess ? "成功しました" : "失敗しました");
                  Dialog.OpenAsObservable(DialogStyle.OK, msg).Subscribe();
                });
                break;
            }
          };
          // On an API error, the panel and the network dialog close and a failure dialog is shown.
          _linePlugin.onApiError = error =>
          {
            Dismiss();
            Debug.Log("Api Error: " + error);
            dialog.Dismiss();
                    Dialog.OpenAsObservable(DialogStyle.OK, "LINEログインに失敗しました").Subscribe();
          };
          // Login is called only after both callbacks are in place, so its outcome reaches them.
          _linePlugin.Login();
        });
      });
    }
  }
}
