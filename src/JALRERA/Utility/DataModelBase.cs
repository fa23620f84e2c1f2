/*
 * Base for save-data models of type T: each instance owns a MultiIo bound to itself, whose local
 * path comes from T's type name, and local load or save errors are reported as crashes tagged with
 * that name.
 */
using UnityEngine;
using Network;
using Network.IO;
using System;
using UniRx;

namespace JALRERA.Utility
{
    public abstract class DataModelBase<T> : ISerializationCallbackReceiver
    {
        readonly MultiIo<T> _io = null;
        protected bool _isLoaded = false;

        static string SaveFileName { get { return typeof(T).Name; } }
        static string DefaultLocalSavePath { get { return DataPath.LocalSavePath(SaveFileName); } }

        protected DataModelBase()
        {
            _io = new MultiIo<T>(this) { LocalPath = DefaultLocalSavePath };
            
            _io.OnLocalLoadError.Subscribe(exception => Manager.AnalyticsManager.Crash($"load by local.{SaveFileName}", exception));
            _io.OnLocalSaveError.Subscribe(exception => Manager.AnalyticsManager.Crash($"save by local.{SaveFileName}", exception));
        }

        /// <summary>
        /// Only marks the model as loaded; the data argument is not used here.
        /// </summary>
        public virtual void SetData(T data)
        {
            _isLoaded = true;
        }

        /// <summary>
        /// Reports false unless a subclass overrides it.
        /// </summary>
        public virtual bool IsValidation()
        {
            return false;
        }

        public abstract void OnAfterDeserialize();
        public abstract void OnBeforeSerialize();

        protected Network.IO.IMultiIo<T> Io { get { return _io; } }
    }
}
