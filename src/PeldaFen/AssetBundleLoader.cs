/*
 * Loads GameObject prefabs from asset bundles fetched by URL, and keeps each downloaded bundle in
 * a static dictionary so that a later request for the same URL skips the network. A new URL is
 * downloaded by a coroutine started on Engine.Instance. Once stored, the bundle's GameObjects load
 * asynchronously, and the caller's callback receives the prefab, the bundle name and the bundle.
 * Callers release bundles through Unload or UnloadAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace PeldaFen
{
    public static class AssetBundleLoader
    {
        public static void LoadFromUrl(string url, string bundleName, Action<GameObject, string, AssetBundle> onLoaded)
        {
            // Every step of the load path calls Caching.ClearCache, so Unity's bundle cache is
            // emptied before each download and load.
            Caching.ClearCache();
            if (!Application.platform.Equals(RuntimePlatform.WindowsPlayer))
            {
                url = "file:///" + url;
            }

            AssetBundle assetBundle = null;
            if (AssetBundleLoader.loadedBundles.ContainsKey(url))
            {
                assetBundle = AssetBundleLoader.loadedBundles[url];
                AssetBundleLoader.LoadPrefab(bundleName, assetBundle, onLoaded);
                return;
            }

            // Only the most recently started coroutine is kept in this field. A static class
            // cannot start coroutines itself, so Engine.Instance runs it.
            AssetBundleLoader.downloadRoutine = AssetBundleLoader.DownloadBundle(url, bundleName, onLoaded);
            Engine.Instance.StartCoroutine(AssetBundleLoader.downloadRoutine);
        }

        public static void UnloadAll()
        {
            foreach (AssetBundle assetBundle in AssetBundleLoader.loadedBundles.Values)
            {
                // Passing false unloads the bundle data but leaves objects already loaded from it
                // alive.
                assetBundle.Unload(false);
            }
            AssetBundleLoader.loadedBundles.Clear();
        }

        public static void Unload(AssetBundle bundle)
        {
            if (bundle == null)
            {
                return;
            }
            if (AssetBundleLoader.loadedBundles != null && AssetBundleLoader.loadedBundles.Count > 0 && AssetBundleLoader.loadedBundles.Values.Contains(bundle))
            {
                // The key is found by a reverse search on the value, and only the first entry
                // holding this bundle is removed.
                AssetBundleLoader.loadedBundles.Remove(AssetBundleLoader.loadedBundles.FirstOrDefault(pair => pair.Value == bundle).Key);
            }
            bundle.Unload(false);
        }

        private static System.Collections.IEnumerator DownloadBundle(string url, string bundleName, Action<GameObject, string, AssetBundle> onLoaded)
        {
            Caching.ClearCache();
            UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(url);
            request.SetRequestHeader("Access-Control-Allow-Origin", "*");
            yield return request.SendWebRequest();
            if (request.isNetworkError || request.isHttpError)
            {
                Debug.LogErrorFormat("Attempt to download model from [{0}] failed with exception {1}", new object[]
                {
                    url,
                    request.error
                });
                // On failure the callback gets null for both the prefab and the bundle, and
                // nothing is cached, so the next call for this URL downloads again.
                if (onLoaded != null)
                {
                    onLoaded(null, bundleName, null);
                }
            }
            else
            {
                AssetBundle bundle = DownloadHandlerAssetBundle.GetContent(request);
                AssetBundleLoader.OnBundleDownloaded(url, bundleName, bundle, onLoaded);
            }
            // The request is disposed on both the success and the failure path.
            request.disposeDownloadHandlerOnDispose = true;
            request.Dispose();
            request = null;
            yield break;
        }

        private static void LoadPrefab(string bundleName, AssetBundle bundle, Action<GameObject, string, AssetBundle> onLoaded)
        {
            Caching.ClearCache();
            bundle.LoadAllAssetsAsync<GameObject>().completed += operation => AssetBundleLoader.OnPrefabLoaded(operation, bundleName, bundle, onLoaded);
        }

        private static void OnPrefabLoaded(AsyncOperation operation, string bundleName, AssetBundle bundle, Action<GameObject, string, AssetBundle> onLoaded)
        {
            Caching.ClearCache();
            // The 'as' cast yields null when the request's asset is not a GameObject. This static
            // field is overwritten by each completion.
            AssetBundleLoader.loadedPrefab = (operation as AssetBundleRequest).asset as GameObject;
            if (onLoaded != null)
            {
                onLoaded(AssetBundleLoader.loadedPrefab, bundleName, bundle);
            }
        }

        private static void OnBundleDownloaded(string url, string bundleName, AssetBundle bundle, Action<GameObject, string, AssetBundle> onLoaded)
        {
            Caching.ClearCache();
            // The indexer overwrites any bundle already stored under this URL instead of throwing.
            AssetBundleLoader.loadedBundles[url] = bundle;
            AssetBundleLoader.LoadPrefab(bundleName, bundle, onLoaded);
        }

        private static GameObject loadedPrefab;

        private static Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();

        private static System.Collections.IEnumerator downloadRoutine = null;
    }
}
