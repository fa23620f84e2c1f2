/*
 * Builds URLs for the game server's API and wraps HTTP GET and POST calls in UniRx observables,
 * most of which parse the JSON reply into a response type. Each public method adds its fields to a
 * dictionary from ApiParam.Base, or ApiParam.Empty for the banner list, picks an endpoint path and
 * passes the URL to one of the private transports. The transports differ in how they handle
 * failure: connection and error dialogs with a retry after the user answers, a silent retry up to
 * five attempts, or a silent retry up to three. Several calls write shared flags in
 * AppSettings.Config and DataManager, such as IsInitialized, IsNewUser and IsRestorationSaveData,
 * and later calls like UserCheckAsObservable read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UniRx;
using Firebase.Auth;
using Network.Firebase;
using JALRERA.Utility;
using JALRERA.Hostesses;
using JALRERA.UI;

namespace JALRERA.Manager
{
	/// <summary>
	/// Keeps no state of its own; every request method returns an observable, and the shared state
	/// lives in AppSettings and DataManager.
	/// </summary>
	public static class ApiManager
	{
		//================================================================
		//【共通メソッド部】
		//================================================================

		/// <summary>
		/// API URL を返却する
		/// GETメソッド用
		/// </summary>
		/// <returns>API URL</returns>
		/// <param name="method">Method name.</param>
		/// <param name="param">Parameter.</param>
		static string GetApiURL(string method, Dictionary<string, object> param = null)
		{
			// With a null dictionary the query stays empty, so the URL ends in a bare "?", for
			// example "{Url}/Tops/getCastDummyData?".
			var queryText = string.Empty;

			if (param != null)
			{
				// GETで引数を渡す時は?hoge=foo&yes=noの形にしないといけないので
				foreach (var addParam in param) {
					queryText += string.Format("{0}={1}", addParam.Key, addParam.Value);
					// The "&" goes after every pair except the one whose key matches the last key
					// in enumeration order, so {cast_id:"c1", money:500} becomes
					// "cast_id=c1&money=500".
					if(!param.Keys.LastOrDefault().Equals(addParam.Key))
					{
						queryText += "&";
					}
				}
			}

			return string.Format("{0}/{1}?{2}",
				AppSettings.Api.Url,
				method,
				queryText);
		}

		/// <summary>
		/// API 通信によるデータ取得 GETメソッド用
		/// </summary>
		/// <returns>The method as observable.</returns>
		/// <param name="apiUrl">API URL.</param>
		static IObservable<string> GetMethodConnectionAsObservable(string apiUrl)
		{
			Debug.Log(apiUrl);

			// The connection dialog is opened first, and the GET is issued only when the dialog
			// observable emits; the dialog is dismissed when the request completes.
			return Dialog.OpenAsObservable(Dialog.Style.NetworkConnection)
				.SelectMany(dialog =>
			{
				return ObservableWWW.Get(apiUrl, BasicAuthorize.Headers)
					.Do(value => Debug.Log(value))
					.DoOnCompleted(() => dialog.Dismiss())
					.Catch<string, Exception>(ex =>
				{
					// On any exception the connection dialog closes and an error dialog opens;
					// when that emits, the whole method is called again, which reopens the
					// connection dialog. No attempt count limits this loop.
					dialog.Dismiss();
					return Dialog.OpenAsObservable(Dialog.Style.NetworkConnectionError)
						.SelectMany(d =>
					{
						return GetMethodConnectionAsObservable(apiUrl);
					});
				});
			});
		}

		/// <summary>
		/// API 通信によるデータ取得 GETメソッド用
		/// </summary>
		/// <returns>The method as observable.</returns>
		/// <param name="apiUrl">API URL.</param>
		static IObservable<string> GetMethodAsObservable(string apiUrl)
		{
			Debug.Log(apiUrl);

			// Silent transport with no dialogs; Retry(5) resubscribes after an error for at most
			// five attempts in total, then the last error reaches the subscriber.
			return ObservableWWW.Get(apiUrl, BasicAuthorize.Headers)
				.Do(value => Debug.Log(value))
				.Retry(5);
		}

		/// <summary>
		/// API 通信によるデータ取得 GETメソッド用
		/// </summary>
		/// <returns>The method connection non hud as observable.</returns>
		/// <param name="apiUrl">API URL.</param>
		static IObservable<string> GetMethodConnectionNonHudAsObservable(string apiUrl)
		{
			Debug.Log(apiUrl);

			// Silent transport with no dialogs; on each error the handler runs and the request is
			// resubscribed, up to three retries before the error propagates.
			return ObservableWWW.Get(apiUrl, BasicAuthorize.Headers)
				.Do(value => Debug.Log(value))
				.OnErrorRetry((System.Exception ex) =>
			{
				// ネットワークエラー時に呼ばれる
				ObservableWWW.Get(apiUrl, BasicAuthorize.Headers);
			}, 3);
		}

		/// <summary>
		/// API 通信によるデータ取得 POSTメソッド用
		/// </summary>
		/// <returns>The method as observable.</returns>
		/// <param name="apiUrl">Api URL.</param>
		/// <param name="param">Parameter.</param>
		static IObservable<string> PostMethodAsObservable(string apiUrl, Dictionary<string, object> param)
		{
			Debug.Log(apiUrl);

			WWWForm form = new WWWForm();
			// Every value is added as its ToString form, so a null value would throw here before
			// any request is made.
			param.ToObservable().Subscribe(kvp => form.AddField(kvp.Key, kvp.Value.ToString()));

			// apiUrl is an endpoint path here, not a full URL; GetApiURL with no parameters yields
			// "{Url}/{path}?" and the fields travel in the form body.
			return ObservableWWW.Post(GetApiURL(apiUrl), form, BasicAuthorize.Headers)
				.Do(value => Debug.Log(value))
				.Retry(5);
		}

		/// <summary>
		/// API 通信によるデータ取得 POSTメソッド用
		/// </summary>
		/// <returns>The method connection as observable.</returns>
		/// <param name="apiUrl">API URL.</param>
		/// <param name="param">Parameter.</param>
		static IObservable<string> PostMethodConnectionAsObservable(string apiUrl, Dictionary<string, object> param)
		{
			Debug.Log(apiUrl);

			WWWForm form = new WWWForm();
			param.ToObservable().Subscribe(kvp => form.AddField(kvp.Key, kvp.Value.ToString()));

			return Dialog.OpenAsObservable(Dialog.Style.NetworkConnection).SelectMany(dialog =>
			{
				return ObservableWWW.Post(GetApiURL(apiUrl), form, BasicAuthorize.Headers)
					.Do(value => Debug.Log(value))
					.DoOnCompleted(() => dialog.Dismiss())
					.Catch<string, Exception>(ex =>
					{
						dialog.Dismiss();
						return Dialog.OpenAsObservable(Dialog.Style.NetworkConnectionError).SelectMany(d => 
						{
							// Unlike the GET variant, the retry after the error dialog runs once,
							// without reopening the connection dialog and with no further Catch,
							// so a second failure reaches the caller.
							return ObservableWWW.Post(GetApiURL(apiUrl), form, BasicAuthorize.Headers);
						});
					});
			});
		}

		public static IObservable<Unit> InitializeCheckAsObservable()
		{
			// Once a previous check has succeeded, this returns Empty, which completes at once
			// without a value, so code that waits for OnNext will not run.
			if (AppSettings.Config.IsInitialized) { return Observable.Empty<Unit>(); }

			// Create defers the challengeCheck request until something subscribes.
			return Observable.Create<Unit>(observer =>
			{
				var param = ApiParam.Base;
				GetMethodConnectionAsObservable(GetApiURL("apis/challengeCheck", param)).Subscribe(result =>
				{
					var response = JsonUtility.FromJson<ApiResponse>(result);
					// A result error stops here, so IsInitialized stays false and the next call
					// asks the server again.
					if (response.IsResultError)
					{
						// A result error reaches the subscriber as the observable's error.
						observer.OnError(new System.Exception("Api: Result Error"));
						return;
					}

					// Only the "restoration" result marks the save data for restoration and treats
					// the user as existing; other successful results leave both flags as they
					// were.
					if (response.result == "restoration")
					{
						DataManager.IsRestorationSaveData = true;
						AppSettings.Config.IsNewUser = false;
					}

					// Setting this makes every later call return Empty at the first check.
					AppSettings.Config.IsInitialized = true;
					observer.OnNext(Unit.Default);
					observer.OnCompleted();
				});

				// Disposing the returned subscription does not cancel the inner request, because
				// the disposable returned is Disposable.Empty.
				return Disposable.Empty;
			});
		}

		//================================================================
		//【アプリ初期化用】
		//================================================================

		/// <summary>
		/// ユーザーのチェックを行います。
		/// 初課金のキャストか、復元キャストのどちらかを読み込む処理
		/// </summary>
		/// <returns>The check as observable.</returns>
		public static IObservable<Unit> UserCheckAsObservable()
		{
            var param = ApiParam.Base;
            // new_flg is sent only while the user is still flagged as new.
            if (AppSettings.Config.IsNewUser)
			{
				param.Add("new_flg", true);
			}

            return GetMethodConnectionAsObservable(GetApiURL("apis/userCheck", param))
                .Do((result) => {
                    // The check is a substring match of the current Firebase user id against the
                    // raw response text, not a parsed field; once it matches, new_flg is no longer
                    // sent on later calls.
                    if (AppSettings.Config.IsNewUser && result.Contains(FirebaseManager.Auth.CurrentUserId))
                    {
                        AppSettings.Config.IsNewUser = false;
                    }
                })
                .AsUnitObservable();
		}

        /// <summary>
        /// ログインボーナスのチェック
        /// </summary>
        /// <returns>The bonus check as observable.</returns>
        public static IObservable<LoginData> LoginBonusCheckAsObservable()
        {
            var param = ApiParam.Base;
            // The bundle version is sent as app_ver along with the base fields.
            param.Add("app_ver", AppSettings.AppBundleVersion);

            return GetMethodConnectionAsObservable(GetApiURL("apis/loginBonusCheck", param))
                .Select(JsonUtility.FromJson<LoginData>);
        }

		/// <summary>
		/// ユーザー情報更新（ユーザー名のみ、またはキャストIDのみ）
		/// </summary>
		/// <returns>The user info as observable.</returns>
		/// <param name="name">Name.</param>
		/// <param name="castId">Cast identifier.</param>
		public static IObservable<Unit> UpdateUserInfoAsObservable(string name = "", string castId = "")
		{
            var param = ApiParam.Base;
			// An empty or null argument is left out, so the name or the cast id can be updated
			// alone; if both are empty, only the base fields are sent.
			if(!string.IsNullOrEmpty(name))
			{
				// The name is escaped here because GetApiURL inserts values as they are.
				param.Add("name", WWW.EscapeURL(name));
			}
			if(!string.IsNullOrEmpty(castId))
			{
				param.Add("cast_id", castId);
			}

            return GetMethodConnectionAsObservable(GetApiURL("apis/userEdit", param)).AsUnitObservable();
		}

		//================================================================
		//【ランキング用】
		//================================================================

		/// <summary>
		/// ランキングデータをサーバへ送信
		/// </summary>
		/// <returns>The ranking data as observable.</returns>
		/// <param name="castId">Cast identifier.</param>
		/// <param name="money">Money.</param>
		public static IObservable<Unit> SendRankingDataAsObservable(string castId, int money)
		{
            // 売上が0円なら送信しない
            if (money > 0){
				// Only positive sales reach this branch; for money of 0 or less the method returns
				// Empty, which completes without sending anything.
				var param = ApiParam.Base;
				param.Add("cast_id", castId);
				param.Add("money", (0 < money) ? money : 0);

                return GetMethodConnectionAsObservable(GetApiURL("ranking-apis/upDates", param)).AsUnitObservable();
			}

			return Observable.Empty<Unit>();
		}

		/// <summary>
		/// ランキングデータを取得
		/// </summary>
		/// <returns>The ranking data as observable.</returns>
		/// <param name="castId">Cast identifier.</param>
		/// <param name="type">Type.</param>
		public static IObservable<RankingData> LoadRankingDataAsObservable(string castId, ApiParam.CustomerRankingType type, int date_type = 1)
		{
            var param = ApiParam.Base;
			param.Add("cast_id", castId);
			// The ranking type goes to the server as its DisplayName string, not as the enum
			// value.
			param.Add("type", ApiParam.DisplayName(type));
			// date_type defaults to 1 when the caller passes nothing.
			param.Add("date_type", date_type);

            return GetMethodConnectionAsObservable(GetApiURL("ranking-apis/download", param))
                .Select(JsonUtility.FromJson<RankingData>);
		}

		//================================================================
		//【バックアップ用】
		//================================================================

		/// <summary>
		/// バックアップ作成
		/// </summary>
		/// <returns>The backup as observable.</returns>
		/// <param name="password">Password.</param>
		public static IObservable<BackupData> CreateBackupAsObservable(string password)
		{
			var param = ApiParam.Base;
			// Base64エンコード
			var encode_password = Encoding.UTF8.GetBytes(password);
		    // The password is sent as Base64 of its UTF-8 bytes; for example, "abc" becomes
		    // "YWJj".
		    var encoded_password = System.Convert.ToBase64String(encode_password);

			param.Add("password", encoded_password);

			// The POST transport puts the encoded password in the form body rather than the query
			// string.
			return PostMethodConnectionAsObservable("apis/createBackupData", param)
				.Select(JsonUtility.FromJson<BackupData>);
		}

		/// <summary>
		/// バックアップ復元
		/// </summary>
		/// <returns>The backup as observable.</returns>
		/// <param name="backupCode">Backup code.</param>
		/// <param name="password">Password.</param>
		public static IObservable<ApiResponse> RestorationBackupAsObservable(string backupCode, string password)
		{
			var param = ApiParam.Base;
			// Base64エンコード
			var encode_password = Encoding.UTF8.GetBytes(password);
		    var encoded_password = System.Convert.ToBase64String(encode_password);
		    
			// Restore uses the same Base64 password encoding as CreateBackupAsObservable, so a
			// password has to be encoded the same way in both calls.
			param.Add("backup_code", backupCode);
			param.Add("password", encoded_password);

			// IsNewUser is set to the inverse of the server's success flag, and the save data is
			// marked for restoration only when the server restored it.
			return PostMethodConnectionAsObservable("apis/restorationBackup", param)
				.Select(JsonUtility.FromJson<ApiResponse>)
				.Do(result => 
					AppSettings.Config.IsNewUser = !result.IsSuccess)
				.Do(result => DataManager.IsRestorationSaveData |= result.IsSuccess);
		}

		//================================================================
		//【LINE機能用】
		//================================================================

		/// <summary>
		/// LINEログインによるバックアップ
		/// </summary>
		/// <returns>The backup as observable.</returns>
		/// <param name="lineId">Line identifier.</param>
		public static IObservable<ApiResponse> LINELoginBackupAsObservable(string lineId)
		{
			return LINELoginAsObservable(AppSettings.LINE.Method.Backup, lineId);
		}

		/// <summary>
		/// LINEログインによるバックアップの復元
		/// </summary>
		/// <returns>The restoration as observable.</returns>
		/// <param name="lineId">Line identifier.</param>
		public static IObservable<ApiResponse> LINELoginRestorationAsObservable(string lineId)
		{
			// Same state updates as the backup-code restore: IsNewUser follows the response, and
			// the restoration flag is set when the restore succeeded.
			return LINELoginAsObservable(AppSettings.LINE.Method.Restoration, lineId)
				.Do(result => 
					AppSettings.Config.IsNewUser = !result.IsSuccess)
				.Do(result => DataManager.IsRestorationSaveData |= result.IsSuccess);
		}

		/// <summary>
		/// LINEログイン
		/// </summary>
		/// <returns>The restoration as observable.</returns>
		/// <param name="method">Method.</param>
		/// <param name="lineId">Line identifier.</param>
		static IObservable<ApiResponse> LINELoginAsObservable(AppSettings.LINE.Method method, string lineId)
		{
			var param = ApiParam.Base;
			param.Add("line_uid", lineId);

			// Any method other than Backup is sent to the restoration path.
			var uri = (method == AppSettings.LINE.Method.Backup) ? "LineLogins/backup" :
				"LineLogins/restoration";
			
			return GetMethodConnectionAsObservable(GetApiURL(uri, param))
				.Select(JsonUtility.FromJson<ApiResponse>);
		}

		//================================================================
		//【バナー用】
		//================================================================

		/// <summary>
		/// バナー一覧
		/// </summary>
		/// <returns>The banners data as observable.</returns>
		/// <param name="castId">Cast identifier.</param>
		public static IObservable<BannersData> BannersAsObservable(string castId, int  castLevel, string appVer)
		{
			// Starts from ApiParam.Empty rather than ApiParam.Base, so only the fields added below
			// are certain to be sent.
			var param = ApiParam.Empty;

			param.Add("cast_id", castId);
			param.Add("cast_level", castLevel);
			param.Add("app_ver", appVer);

            // Uses the dialog-free transport with up to three retries.
            return GetMethodConnectionNonHudAsObservable(GetApiURL("banners/getBannersApi", param))
                .Select(JsonUtility.FromJson<BannersData>);
		}

		//================================================================
		//【外部取得用】
		//================================================================

		/// <summary>
		/// バナーなどを読み込む
		/// </summary>
		/// <returns>The loading as observable.</returns>
		/// <param name="imgPath">Image path.</param>
		public static IObservable<Texture2D> BannerLoadingAsObservable(string imgPath)
		{
			// The image URL is fetched as given with the same basic-auth headers, with no dialog
			// and no retry, so any error goes straight to the subscriber.
			return ObservableWWW.GetWWW(imgPath, BasicAuthorize.Headers)
				.Select(www => www.texture);
		}
		//================================================================
		//【キュレジット履歴用】
		//================================================================
		public static IObservable<ApiResponse> SaveDiaHistoryAsObservable(DiasRow diasRow) {
			var param = ApiParam.Base;
 
			// The fixed title and the contents text are URL-escaped because GetApiURL does not
			// escape values; contents embeds the row's Count.
			param.Add("title",    WWW.EscapeURL("キュレジット購入"));
			param.Add("contents", WWW.EscapeURL(String.Format("キュレジット ×{0}の購入",diasRow.Count)));
			// The row supplies the toll and free amounts through its Toll() and Free() methods.
			param.Add("toll",     diasRow.Toll());
			param.Add("free",     diasRow.Free());
			
			return GetMethodConnectionAsObservable(GetApiURL("UserDiaHistories/saveHistory", param))
				.Select(JsonUtility.FromJson<ApiResponse>);
		}

		/// <summary>
		/// Overload for arbitrary entries: empty title or contents are left out, while toll and
		/// free are always sent and default to 0.
		/// </summary>
		public static IObservable<ApiResponse> SaveDiaHistoryAsObservable(string title="", string contents="", int toll=0, int free=0) {
			var param = ApiParam.Base;
			
			if (!string.IsNullOrEmpty(title   )) { param.Add("title",    WWW.EscapeURL(title));    }
			if (!string.IsNullOrEmpty(contents)) { param.Add("contents", WWW.EscapeURL(contents)); }

			param.Add("toll",     toll);
			param.Add("free",     free);

			return GetMethodConnectionAsObservable(GetApiURL("UserDiaHistories/saveHistory", param))
				.Select(JsonUtility.FromJson<ApiResponse>);
		}
		
		/// <summary>
		/// 履歴を取得させる
		/// </summary>
		/// <returns>The dia history as observable.</returns>
		public static IObservable<DiaHistoryData> GetDiaHistoryAsObservable(int page = 1)
		{
			var param = ApiParam.Base;
			// page defaults to 1.
			param.Add("page", page);

			return GetMethodConnectionAsObservable(GetApiURL("UserDiaHistories/getHistoryList", param))
				.Select(JsonUtility.FromJson<DiaHistoryData>);
		}

		//================================================================
		//【ダミーデータのグラフ】
		//================================================================
		/// <summary>
		/// scoreAPIのダミーデータ
		/// </summary>
		/// <returns>CastGraphData</returns>
		public static IObservable<CastGraphData> GetCastDummyDataAsObservable()
		{
			// Passing null parameters sends none of the base fields, and the URL ends in "?".
			return GetMethodConnectionAsObservable(GetApiURL("Tops/getCastDummyData", null))
				.Select(JsonUtility.FromJson<CastGraphData>);
		}

		//================================================================
		//【上部タブバナー】 
		//================================================================
		public static IObservable<CastGraphData> GetSalesEventDataAsObservable(int event_id = 1)
		{
			var param = ApiParam.Base;
			param.Add("event_id", event_id);
			
			// The event reply is parsed into the same CastGraphData type as the dummy graph data.
			return GetMethodConnectionAsObservable(GetApiURL("SalesEvents/getSalesEventApi", param))
				.Select(JsonUtility.FromJson<CastGraphData>);
		}

		//================================================================
		//【各種告知用】
		//================================================================
		public static IObservable<BannersData> GetSalesEventBannerDataAsObservable() {
			// Uses the silent five-attempt transport, so no dialog appears while this loads.
			return GetMethodAsObservable(GetApiURL("SalesEvents/getSalesBannerApi", null))
				.Select(JsonUtility.FromJson<BannersData>);
		}

		//================================================================
		//【各種スチル用】
		//================================================================
		public static IObservable<EventStillsData> GetSalesEventStillDataAsObservable(string castId) {
			var param = ApiParam.Base;
			param.Add("cast_id", castId);

			// Uses the dialog-free transport with up to three retries, as the banner list does.
			return GetMethodConnectionNonHudAsObservable(GetApiURL("SalesEvents/getSalesEventStillApi", param))
				.Select(JsonUtility.FromJson<EventStillsData>);
		}
	}
}
