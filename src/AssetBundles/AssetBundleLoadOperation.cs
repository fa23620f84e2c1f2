/*
 * An asset load from a bundle, run as a coroutine: each step checks whether the bundle has been
 * downloaded, then loads the asset from it. It is done when the asset is loaded, or at once when
 * the bundle has an error; GetAsset gives null in that case.
 */
using System;
using System.Collections;
using UnityEngine;

namespace AssetBundles
{
	public class AssetBundleLoadAssetOperation : IEnumerator
	{
		readonly string _assetBundleName;
		readonly string _assetName;
		readonly Type _type;
		AssetBundleRequest _request;

		public string Error { get; internal set; }

		public AssetBundleLoadAssetOperation(string assetBundleName, string assetName, Type type)
		{
			_assetBundleName = assetBundleName;
			_assetName = assetName;
			_type = type;
		}

		public object Current { get { return null; } }

		public bool MoveNext()
		{
			return !IsDone();
		}

		public void Reset()
		{
		}

		public bool IsDone()
		{
			if (_request != null)
			{
				return _request.isDone;
			}
			if (Error != null)
			{
				return true;
			}
			string error;
			var bundle = AssetBundleManager.GetLoadedAssetBundle(_assetBundleName, out error);
			if (bundle != null)
			{
				_request = bundle.m_AssetBundle.LoadAssetAsync(_assetName, _type);
				return false;
			}
			Error = error;
			return Error != null;
		}

		public T GetAsset<T>() where T : UnityEngine.Object
		{
			return _request != null && _request.isDone ? _request.asset as T : null;
		}
	}
}
