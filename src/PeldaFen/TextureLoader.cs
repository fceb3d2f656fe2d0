/*
 * Loads a texture from a path through UniRx's WWW wrapper, passing it to the callback on success
 * or logging the URL and exception on failure.
 */
using System;
using UniRx;
using UnityEngine;

namespace PeldaFen
{
    public static class TextureLoader
    {
        public static void LoadTexture(string url, Action<Texture> onLoaded)
        {
            if (!Application.platform.Equals(RuntimePlatform.WindowsPlayer))
                url = "file://" + url;

            var DEFAULT_REQUEST_HEADERS = new System.Collections.Generic.Dictionary<string, string>();
            DEFAULT_REQUEST_HEADERS.Add("Access-Control-Allow-Origin", "*");
            UniRx.ObservableWWW.GetWWW(url, DEFAULT_REQUEST_HEADERS)
                .Timeout(TimeSpan.FromMilliseconds(2000)).Subscribe(www => onLoaded(www.texture),
                exception => Debug.LogErrorFormat("Attempt to download texture from [{0}] failed with exception {1}", url, exception));
        }
    }
}
