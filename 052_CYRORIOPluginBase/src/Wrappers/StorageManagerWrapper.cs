/*
 * Adapts a storage manager to IStorageManager by forwarding each call unchanged to one of two
 * targets. One target is an object reached through dynamic late binding, and the other is a typed
 * IStorageManager. Which one is used depends on which constructor ran, and it is checked again on
 * every call.
 */
using System;
using CYRORIO.Plugin.Base.Interfaces;

namespace CYRORIO.Plugin.Base.Wrappers
{
    public class StorageManagerWrapper : IStorageManager
    {
        /// <summary>
        /// Set only by the dynamic constructor; when non-null it takes priority over
        /// innerStorageManager in every method.
        /// </summary>
        private readonly dynamic dynamicStorageManager;
        private readonly IStorageManager innerStorageManager;

        /// <summary>
        /// Members are resolved at run time, so a target lacking a matching method fails only when
        /// that method is first called.
        /// </summary>
        public StorageManagerWrapper(dynamic storageManagerWrapper)
        {
            dynamicStorageManager = storageManagerWrapper;
        }

        /// <summary>
        /// If neither field was set, every method dereferences a null innerStorageManager.
        /// </summary>
        public StorageManagerWrapper(IStorageManager storageManager)
        {
            innerStorageManager = storageManager;
        }

        public Guid CreateStorage(string storageKey)
        {
            // The dynamic call returns a dynamic value, which is converted to Guid on return.
            if (dynamicStorageManager != null)
                return dynamicStorageManager.CreateStorage(storageKey);
            else
                return innerStorageManager.CreateStorage(storageKey);
        }

        public bool TryGetStorage(string storageKey, out Guid dataValue)
        {
            if (dynamicStorageManager != null)
                return dynamicStorageManager.TryGetStorage(storageKey, out dataValue);
            else
                return innerStorageManager.TryGetStorage(storageKey, out dataValue);
        }

        public Guid GetDefaultStorageId()
        {
            if (dynamicStorageManager != null)
                return dynamicStorageManager.GetDefaultStorageId();
            else
                return innerStorageManager.GetDefaultStorageId();
        }

        public bool DeleteStorage(Guid storageId)
        {
            if (dynamicStorageManager != null)
                return dynamicStorageManager.DeleteStorage(storageId);
            else
                return innerStorageManager.DeleteStorage(storageId);
        }

        /// <summary>
        /// The default of true for temporary applies only to callers using this class's signature
        /// and is passed on explicitly to either target.
        /// </summary>
        public void SetData(Guid storageId, string dataKey, string data, bool temporary = true)
        {
            if (dynamicStorageManager != null)
                dynamicStorageManager.SetData(storageId, dataKey, data, temporary);
            else
                innerStorageManager.SetData(storageId, dataKey, data, temporary);
        }

        public bool TryGetData(Guid storageId, string dataKey, out string value)
        {
            if (dynamicStorageManager != null)
                return dynamicStorageManager.TryGetData(storageId, dataKey, out value);
            else
                return innerStorageManager.TryGetData(storageId, dataKey, out value);
        }

        public bool DeleteData(Guid storageId, string dataKey)
        {
            if (dynamicStorageManager != null)
                return dynamicStorageManager.DeleteData(storageId, dataKey);
            else
                return innerStorageManager.DeleteData(storageId, dataKey);
        }
    }
}
