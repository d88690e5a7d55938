/*
 * Asset bundle access: maps scene names to paths, loads bundles and typed assets by path in either
 * sync or enumerator form, and unloads opened bundles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ObleNia.ResourceSystem
{
    public interface IAssetBundlesManager
    {
        void InitNewAssetBundles();

        string GetScenePathByName(string sceneName);

        AssetBundle GetOrLoadBundleByPath(string path);

        /// <summary>
        /// The async variants return IEnumerator so they can run as Unity coroutines.
        /// </summary>
        IEnumerator GetOrLoadBundleByPathAsync(string path);

        IEnumerator LoadAsync<T>(string path) where T : UnityEngine.Object;

        T Load<T>(string path) where T : UnityEngine.Object;

        void UnloadAllOpenedBundles(bool destroyObjects);

        Dictionary<string, string> ScenesPathsByName { get; }
    }

}
