/*
 * A base for prefab-backed UI parts: it loads and instantiates a prefab named after the type
 * argument, caches the RectTransform, and offers a selection stream that fires when a forwarded
 * click names this part's target object.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UnityEngine.Events;
using JALRERA.Manager;
using JALRERA.Utility;

namespace JALRERA.UI
{
    public class ContentChildren<Type> : MonoBehaviour
    {
        protected Subject<Unit> selectedObserver;
        protected RectTransform rectTransform;
        protected GameObject targetObject;

        public static void Create(System.Action<Type> loadComplete)
        {
            ContentChildren<Type>.CreateAsObservable().Subscribe(loadComplete);
        }

        public static IObservable<Type> CreateAsObservable()
        {
            // The prefab name is the type's class name, so ContentChildren<Badge> loads "Badge"
            // from "prefabs"; the prefab needs a component of that type.
            return AssetsManager.LoadingAsObservable<GameObject>("prefabs", typeof(Type).Name)
                .Select(prefab => Instantiate(prefab).GetComponent<Type>());
        }

        /// <summary>
        /// Subclasses that override this must call base.Awake, or rectTransform and
        /// selectedObserver stay null.
        /// </summary>
        protected virtual void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            selectedObserver = new Subject<Unit>();
        }

        protected virtual void OnDestroy()
        {
            if (selectedObserver != null)
                selectedObserver.Dispose ();
            selectedObserver = null;
        }

        public void SetParent(Transform t)
        {
            rectTransform.SetParent (t);
            rectTransform.localScale = Vector3.one;
            rectTransform.localPosition = Vector3.zero;
            // A zero sizeDelta makes the rect the size of its anchor area, so with stretched
            // anchors the child fills its new parent.
            rectTransform.sizeDelta = Vector2.zero;
        }

        protected void EnableSetChildrens<T>(bool isEnable) where T : MonoBehaviour
        {
            // GetComponentsInChildren includes this object itself and skips inactive children.
            var buttons = GetComponentsInChildren<T>().ToList();
            buttons.ForEach(button => button.enabled = isEnable);
        }

        protected void InteractableSetChilderens<T>(bool interactable) where T : Selectable
        {
            var buttons = GetComponentsInChildren<T>().ToList();
            buttons.ForEach(button => button.interactable = interactable);
        }

        public void OnClicked(GameObject targetButton)
        {
            // When targetObject is set, it replaces this object as the one a click must match.
            if (targetObject != null) {
                if (targetObject.Equals (targetButton))
                    selectedObserver.OnNext (new Unit ());
            } else {
                if (this.gameObject.Equals (targetButton))
                    selectedObserver.OnNext (new Unit ());
            }
        }

        public void SetScrollEvent(ScrollRectExEvent exEvent)
        {
            exEvent.AddListener (this.OnClicked);
        }
    }
}
