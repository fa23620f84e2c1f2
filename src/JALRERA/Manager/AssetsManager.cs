/*
 * Loads Unity assets through a shared in-memory cache, trying Resources first and falling back to
 * asset bundles. Startup runs as one chained observable. It first clears stale caches if the
 * current version's cache is not yet marked removed, then initializes the bundle manifest from the
 * server URL, then downloads bundles behind a progress dialog. Network failures in the last two
 * stages show an error dialog and start that stage again. The static CacheList is shared by the
 * public cache helpers and the Resources loader. Asset bundle loads report an error until the
 * manifest bundles are loaded, which the startup chain performs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AssetBundles;
using JALRERA.UI;
using JALRERA.Utility;
using UniRx;
using UnityEngine;

namespace JALRERA.Manager {
	/// <summary> アセットバンドル管理 </summary>
	public static class AssetsManager {
		/// <summary> キャッシュクリア </summary>
		public static void ClearCache() {
			// Only the in-memory dictionary is emptied; Unity's on-disk bundle cache is cleared
			// separately during the version check.
			CacheList.Clear();
		}

		#region Chache

		/// <summary> キャッシュ対象リスト </summary>
		private static readonly Dictionary<string, UnityEngine.Object> CacheList = new Dictionary<string, UnityEngine.Object>();

		/// <summary> キャッシュ有無 </summary>
		/// <param name="key">キャッシュキー</param>
		public static bool IsChached(string key) {
			// LoadingResourceAsObservable stores entries under "bundleName/assetPath", so lookups
			// for those entries must build the same key.
			return CacheList.ContainsKey(key);
		}

		/// <summary> キャッシュを追加 </summary>
		/// <param name="key">キャッシュキー</param>
		/// <param name="cacheObject">格納するオブジェクト</param>
		public static void AddChache(string key, UnityEngine.Object cacheObject) {
			// A duplicate key is ignored, so the first object stored under a key stays and later
			// adds never replace it.
			if (IsChached(key) == false) {
				CacheList.Add(key, cacheObject);
			}
		}

		/// <summary> キャッシュから参照 </summary>
		/// <param name="key">キャッシュキー</param>
		public static UnityEngine.Object LoadChache(string key) {
			// A missing key yields null, the same result as a stored null.
			return IsChached(key) ? CacheList[key] : null;
		}

		#endregion



		/// <summary>
		/// 前バージョンのキャッシュが残っていた場合に削除する。
		/// </summary>
		private static IObservable<Unit> VersionCheckOnClearCacheAsObservable() {
			// When the current version's cache is already marked removed, one Unit is emitted and
			// the sequence completes immediately.
			return Observable.Create<Unit>(observer => {
				// キャッシュ削除済み
				if (AppSettings.AssetBundle.IsCurrentCacheRemoved()) {
					observer.OnNext(Unit.Default);
					observer.OnCompleted();
					return Disposable.Empty;
				}
				// Otherwise this polls once per frame, forwarding a Unit each frame, until
				// Caching.ready becomes true; the clearing runs only on completion, after Unity's
				// cache is ready.
				return Observable
					.IntervalFrame(1)
					.TakeWhile(_ => Caching.ready == false)
					.AsUnitObservable()
					.DoOnCompleted(() => {
						Debug.Log("Clear Cache");
						// Both the dictionary and Unity's default disk cache are cleared, then
						// removal is recorded so later runs take the early path.
						ClearCache();
						Caching.defaultCache.ClearCache();
						AppSettings.AssetBundle.CurrentCacheRemove();
					})
					.Subscribe(observer);
			});
		}

		/// <summary> アセットバンドルのローディング開始 </summary>
		public static IObservable<Unit> InitializeLoadingAssetBundleAsObservable() {
			// Concat starts each stage only after the previous one completes, so the manifest is
			// requested after the cache check and downloads begin only after the manifest is
			// ready.
			return VersionCheckOnClearCacheAsObservable()
				.Concat(InitializeAssetBundleManifestAsObservable())
				.Concat(DownloadingAssetBundlesAsObservable().AsUnitObservable());
		}

		/// <summary> アセットバンドルのダウンロード </summary>
		private static IObservable<DownloadingAssets> DownloadingAssetBundlesAsObservable() {
			return Observable.Create<DownloadingAssets>(observer => {
				
				
				// Each DownloadingAssets update is fed to the progress dialog, which is dismissed
				// on completion or error; on error a connection-error dialog opens and, once it
				// emits, the whole download, with a new progress dialog, is started again.
				return Dialog.OpenAsObservable(Dialog.Style.DownloadProgress)
					.SelectMany(progressDialog => 
						AssetBundleManager
							.LoadingManifestAssetBundlesAsObservable()//アセットバンドルダウンロード
							.Do(progressDialog.SetDownlodingAssets)
							.DoOnCompleted(progressDialog.Dismiss)
							.DoOnError(e => { progressDialog.Dismiss(); })
							.Catch((Exception exception) => Dialog.OpenAsObservable(Dialog.Style.NetworkConnectionError).SelectMany(_ => DownloadingAssetBundlesAsObservable())))// 再試行
					.DoOnCompleted(observer.OnCompleted)
					.Subscribe();
			});
		}

		/// <summary> アセットバンドルマニフェストの初期化 </summary>
		private static IObservable<Unit> InitializeAssetBundleManifestAsObservable() {
			// ローカルからサーバURLへ変更
			AssetBundleManager.SetSourceAssetBundleURL(AppSettings.Url.AssetBundle);
			// The URL above is set when the method is called rather than on subscription, and each
			// retry calls the method again.
			return Observable.Create<Unit>(observer => {
				// The connection dialog stays open while the manifest initializes; a failure
				// dismisses it, shows an error dialog and then begins a new attempt, repeating
				// until one succeeds.
				return Dialog.OpenAsObservable(Dialog.Style.NetworkConnection)
					.SelectMany(dialog =>
						AssetBundleManager
							.InitializeAsObservable()
							.DoOnCompleted(dialog.Dismiss)
							.DoOnError(e => { dialog.Dismiss(); })
							.AsUnitObservable()
							.Catch((Exception ex) => Dialog.OpenAsObservable(Dialog.Style.NetworkConnectionError).AsUnitObservable().Concat(InitializeAssetBundleManifestAsObservable())))// 再試行
					.DoOnCompleted(observer.OnCompleted)
					.Subscribe();
			});
		}

		/// <summary> Resourcesから読み込む事前準備 </summary>
		public static IObservable<T> LoadingResourceAsObservable<T>(string bundleName, string assetPath) where T : UnityEngine.Object {
			return Observable.Create<T>(observer => {
				// One string serves as both cache key and Resources path: bundle "ui" with path
				// "icon" loads and caches "ui/icon".
				var path = bundleName + "/" + assetPath;
				// A cache hit answers at once without touching Resources; the as cast yields null
				// if the cached object is another type.
				if (CacheList.ContainsKey(path)) {
					observer.OnNext(CacheList[path] as T);
					observer.OnCompleted();
					return Disposable.Empty;
				}
				return Resources
					.LoadAsync<T>(path)
					.AsObservable()
					.Subscribe(operation => {
						// The operation observable can report before loading finishes; only the
						// finished request is used.
						if (operation.isDone == false) return;

						var request = operation as ResourceRequest;
						// A missing asset becomes an error, which LoadingAsObservable uses as its
						// signal to try asset bundles.
						if (request.asset == null) {
							observer.OnError(new Exception("Nothing"));
						} else {
							// Checked again because another load of the same path may have cached
							// the asset while this one was pending.
							if (CacheList.ContainsKey(path) == false) CacheList.Add(path, request.asset);
							observer.OnNext(request.asset as T);
							observer.OnCompleted();
						}
					});
			});
		}


		/// <summary> AssetBundleから非同期で受け取る </summary>
		/// <typeparam name="T">バンドルしたデータがどの型かを指定する</typeparam>
		/// <param name="bundleName">アセットバンドルファイル名</param>
		/// <param name="assetPath">アセットからの相対パス</param>
		/// <returns>指定したアセットの型データを返します。</returns>
		public static IObservable<T> LoadingAssetBundleAsObservable<T>(string bundleName, string assetPath) where T : UnityEngine.Object {
			return Observable.Create<T>(observer => {
				if (AssetBundleManager.IsLoadedManifestAssetBundles) {
					string error;
					var bundle = AssetBundleManager.GetLoadedAssetBundle(bundleName, out error);
					// With no loaded bundle, the manager loads bundle and asset together; with a
					// loaded bundle and no error text, the asset is read from it directly.
					if (bundle == null) {
						var operation = AssetBundleManager.LoadAssetAsync(bundleName, assetPath, typeof(T));
						operation.ToObservable().Subscribe(_ => {
							if (operation.IsDone() == false) return;
							observer.OnNext(operation.GetAsset<T>());
							observer.OnCompleted();
						});
					} else if (string.IsNullOrEmpty(error)) {
						bundle.m_AssetBundle.LoadAssetAsync<T>(assetPath)
							.AsObservable().Subscribe(operation => {
								if (operation.isDone == false) return;
								var loadAssetBundle = operation as AssetBundleRequest;
								// Assets from bundles are not added to CacheList, unlike those
								// from Resources.
								observer.OnNext(loadAssetBundle.asset as T);
								observer.OnCompleted();
							});
					} else {
						observer.OnError(new Exception(error));
					}
				} else {
					observer.OnError(new Exception("UseAssetBundle is FALSE"));
				}

				// The returned disposable does nothing, so unsubscribing leaves the inner loads
				// running.
				return Disposable.Create(() => { });
			});

		}

		/// <summary> AssetBundleから非同期で受け取る </summary>
		/// <typeparam name="T">バンドルしたデータがどの型かを指定する</typeparam>
		/// <param name="bundleName">アセットバンドルファイル名</param>
		/// <param name="assetPath">アセットからの相対パス</param>
		/// <param name="isResources">Resourcesから読み込む場合にFalseを指定</param>
		/// <returns>指定したアセットの型データを返します。</returns>
		public static IObservable<T> LoadingAsObservable<T>(string bundleName, string assetPath, bool isResources = false) where T : UnityEngine.Object {
			return Observable.Create<T>(observer => {
				// Values and completion from the Resources path pass straight through; on its
				// error, isResources true reports an error, otherwise the asset bundle path
				// answers the same observer.
				return LoadingResourceAsObservable<T>(bundleName, assetPath)
					.Subscribe(observer.OnNext, (Exception exception) => {
						if (isResources) {
							observer.OnError(new Exception("Resources is FALSE"));
						} else {
							LoadingAssetBundleAsObservable<T>(bundleName, assetPath).Subscribe(observer);
						}
					}, observer.OnCompleted);
			});
		}
	}
}
