/*
 * Extension helpers for UI objects: removing every child of a transform, and moving an object with
 * all its children to a named layer.
 */
using UnityEngine;

namespace JALRERA.Utility
{
    public static class UGUIExtensions
    {
        /// <summary>
        /// Destroys every child; as with any Destroy, they go at the end of the frame.
        /// </summary>
        public static void RemoveChildrens(this Transform transform)
        {
            foreach (Transform child in transform)
            {
                Object.Destroy(child.gameObject);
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
