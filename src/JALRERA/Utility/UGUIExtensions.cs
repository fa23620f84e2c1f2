/*
 * Extension helpers for UI objects: loading an image's texture or sprite by folder and name,
 * loading a texture from a server URL, removing every child of a transform, moving an object with
 * all its children to a named layer, and notifying a reactive property's current value again.
 */
using System;
using JALRERA.Manager;
using NAsoft_EasyFlow;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace JALRERA.Utility
{
    public static class UGUIExtensions
    {
        /// <summary>
        /// The texture at folder/name (Resources, or an asset bundle of that folder) once loaded.
        /// </summary>
        public static void LoadingTexture(this RawImage image, string folder, string name)
        {
            AssetsManager.LoadingAsObservable<Texture>(folder, name).Subscribe(texture => image.texture = texture);
        }

        public static void LoadingTexture(this Image image, string folder, string name)
        {
            AssetsManager.LoadingAsObservable<Sprite>(folder, name).Subscribe(sprite => image.sprite = sprite);
        }

        /// <summary>
        /// Downloads the texture at url into the image; emits once it is set.
        /// </summary>
        public static IObservable<Unit> LoadingServerTextureAsObservable(this RawImage image, string url)
        {
            return ApiManager.BannerLoadingAsObservable(url).Do(texture => image.texture = texture).AsUnitObservable();
        }

        public static IObservable<Unit> LoadingServerTextureAsObservable(this Cover_UGUI cover, string url)
        {
            return ApiManager.BannerLoadingAsObservable(url).Do(cover.SetTexture).AsUnitObservable();
        }

        /// <summary>
        /// Notifies the current value again, for example to redraw a list for the same tab.
        /// </summary>
        public static void CurrentForceNotify<T>(this ReactiveProperty<T> property)
        {
            property.SetValueAndForceNotify(property.Value);
        }

        /// <summary>
        /// Destroys every child; as with any Destroy, they go at the end of the frame.
        /// </summary>
        public static void RemoveChildrens(this Transform transform)
        {
            foreach (Transform child in transform)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// The object and all its children take the layer, for example "Pickup".
        /// </summary>
        public static void ChangeLayer(this GameObject gameObject, string layerName)
        {
            var layer = LayerMask.NameToLayer(layerName);
            gameObject.layer = layer;
            foreach (Transform child in gameObject.transform)
            {
                child.gameObject.ChangeLayer(layerName);
            }
        }
    }
}
