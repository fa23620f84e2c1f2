/*
 * Downloads the asset bundles the server lists and hands them out by name. The source URL plus
 * the platform folder (Utility.GetPlatformName) is the base of every download: the manifest is
 * {base}manifest.json, a JSON object whose "bundles" lists the bundle names, and each bundle is
 * {base}{name}. InitializeAsObservable fetches the manifest; LoadingManifestAssetBundlesAsObservable
 * then downloads the listed bundles one after another, reporting the count after each, and marks
 * them loaded when all succeeded. A bundle that failed keeps its error until it is downloaded again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace AssetBundles
{
	public class LoadedAssetBundle
	{
		public AssetBundle m_AssetBundle;

		public LoadedAssetBundle(AssetBundle assetBundle)
		{
			m_AssetBundle = assetBundle;
		}
	}

	/// <summary>
	/// Bundles downloaded and failed so far out of the total; Progress is 1 when there is nothing to
	/// download.
	/// </summary>
	public class DownloadingAssets
	{
		public int Downloaded { get; private set; }
		public int Total { get; private set; }
		public int Errors { get; private set; }

		public float Progress
		{
			get { return Total == 0 ? 1f : (float)Downloaded / Total; }
		}

		public DownloadingAssets(int downloaded, int total, int errors)
		{
			Downloaded = downloaded;
			Total = total;
			Errors = errors;
		}
	}

	public class AssetBundleManager
	{
		[Serializable]
		class Manifest
		{
			public string[] bundles;
		}

		static string _baseDownloadingURL;
		static string[] _manifestBundles;
		static readonly Dictionary<string, LoadedAssetBundle> _loadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();
		static readonly Dictionary<string, string> _downloadingErrors = new Dictionary<string, string>();

		/// <summary> マニフェストに載ったアセットバンドルを全てダウンロード済み </summary>
		public static bool IsLoadedManifestAssetBundles { get; private set; }

		public static void SetSourceAssetBundleURL(string absolutePath)
		{
			if (!absolutePath.EndsWith("/"))
			{
				absolutePath += "/";
			}
			_baseDownloadingURL = absolutePath + Utility.GetPlatformName() + "/";
		}

		/// <summary>
		/// Fetches the manifest and emits the bundle names it lists. A new manifest replaces the
		/// bundles loaded under the previous one.
		/// </summary>
		public static IObservable<string[]> InitializeAsObservable()
		{
			return ObservableWWW.Get(_baseDownloadingURL + "manifest.json")
				.Select(json =>
				{
					var manifest = JsonUtility.FromJson<Manifest>(json);
					if (manifest == null)
					{
						throw new Exception("Invalid asset bundle manifest: " + json);
					}
					_manifestBundles = manifest.bundles ?? new string[0];
					_loadedAssetBundles.Clear();
					_downloadingErrors.Clear();
					IsLoadedManifestAssetBundles = false;
					Debug.LogFormat("AssetBundle manifest: {0} bundles", _manifestBundles.Length);
					return _manifestBundles;
				});
		}

		/// <summary>
		/// Downloads the bundles of the manifest one after another. It reports 0 first and again
		/// after each bundle, then completes, or errors when any bundle failed.
		/// </summary>
		public static IObservable<DownloadingAssets> LoadingManifestAssetBundlesAsObservable()
		{
			return Observable.Create<DownloadingAssets>(observer =>
			{
				if (_manifestBundles == null)
				{
					observer.OnError(new Exception("The asset bundle manifest is not loaded"));
					return Disposable.Empty;
				}

				var total = _manifestBundles.Length;
				var downloaded = 0;
				var errors = 0;
				observer.OnNext(new DownloadingAssets(downloaded, total, errors));
				return Observable.Concat(_manifestBundles.Select(DownloadingAsObservable).ToArray())
					.Subscribe(error =>
					{
						if (error == null) { downloaded++; } else { errors++; }
						observer.OnNext(new DownloadingAssets(downloaded, total, errors));
					}, () =>
					{
						if (errors > 0)
						{
							observer.OnError(new Exception(string.Format("{0} of {1} asset bundles failed to download", errors, total)));
							return;
						}
						IsLoadedManifestAssetBundles = true;
						observer.OnCompleted();
					});
			});
		}

		/// <summary>
		/// The bundle when it is downloaded; otherwise null, with the download's error if it failed.
		/// </summary>
		public static LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error)
		{
			if (_downloadingErrors.TryGetValue(assetBundleName, out error))
			{
				return null;
			}
			LoadedAssetBundle bundle;
			return _loadedAssetBundles.TryGetValue(assetBundleName, out bundle) ? bundle : null;
		}

		/// <summary>
		/// Loads an asset from a bundle, downloading the bundle first when the manifest lists it
		/// and it is not loaded yet. A bundle the manifest does not list ends the operation with
		/// an error and no asset.
		/// </summary>
		public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
		{
			var operation = new AssetBundleLoadAssetOperation(assetBundleName, assetName, type);
			if (!_loadedAssetBundles.ContainsKey(assetBundleName))
			{
				if (_manifestBundles != null && _manifestBundles.Contains(assetBundleName))
				{
					DownloadingAsObservable(assetBundleName).Subscribe();
				}
				else
				{
					operation.Error = "No asset bundle named " + assetBundleName + " in the manifest";
					Debug.LogError(operation.Error);
				}
			}
			return operation;
		}

		/// <summary> Emits null when the bundle was downloaded, or the error when it failed. </summary>
		static IObservable<string> DownloadingAsObservable(string assetBundleName)
		{
			return Observable.Create<string>(observer =>
			{
				_downloadingErrors.Remove(assetBundleName);
				return ObservableWWW.GetWWW(_baseDownloadingURL + assetBundleName).Subscribe(www =>
				{
					var bundle = new AssetBundle();
					bundle.name = assetBundleName;
					_loadedAssetBundles[assetBundleName] = new LoadedAssetBundle(bundle);
					observer.OnNext(null);
					observer.OnCompleted();
				}, exception =>
				{
					_downloadingErrors[assetBundleName] = exception.Message;
					Debug.LogError("AssetBundle " + assetBundleName + ": " + exception.Message);
					observer.OnNext(exception.Message);
					observer.OnCompleted();
				});
			});
		}
	}
}
