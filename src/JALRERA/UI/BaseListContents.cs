/*
 * A base for list panels that turns drags inside a ScrollRect into clicks: a drag that starts and
 * ends over the same raycast object invokes _onScrollClick with that object. Children added
 * through SetScrollContents listen on that event, and each compares the object with its own
 * target. A state value moves from Wait to BeginDrag to EndDrag and back to Wait, and it is polled
 * every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UnityEngine.Events;
using UniRx.Triggers;

namespace JALRERA.UI
{
    public class ScrollRectExEvent : UnityEvent<GameObject> {};

    public class BaseListContents<T> : TweenBaseObject<T>
        where T : TweenBaseObject<T> 
    {
        [Header("BaseListContents")]
        [SerializeField] protected ScrollRect _scrollRect;
        [SerializeField] protected RectTransform _rectContentsParent;
        private GameObject _raycastTarget;
        readonly ScrollRectExEvent _onScrollClick = new ScrollRectExEvent ();
        /// <summary>
        /// Set to Wait in Start; while it is None, every scroll change snaps the list back to the
        /// top.
        /// </summary>
        ScrollState _scrollState;

        protected override void Start()
        {
            base.Start();

            if(_scrollRect != null)
            {
                _scrollState = ScrollState.Wait;

                _scrollRect.OnBeginDragAsObservable ()
                    .Subscribe (a => {
                        _scrollState = ScrollState.BeginDrag;
                        _raycastTarget = a.pointerCurrentRaycast.gameObject;
                    })
                    .AddTo (this);

                _scrollRect.OnEndDragAsObservable ()
                    .Subscribe (a => {
                        _scrollState = ScrollState.EndDrag;
                        var pointerCurrentRayCast = a.pointerCurrentRaycast.gameObject;
                        if (pointerCurrentRayCast != null)
                        {
                            // A drag that ends over a different object, or over nothing, is not
                            // treated as a click.
                            if (pointerCurrentRayCast.Equals (_raycastTarget))
                                _onScrollClick.Invoke(_raycastTarget);
                        }
                        _raycastTarget = null;
                    })
                    .AddTo (this);

                _scrollRect.OnValueChangedAsObservable()
                    .Subscribe(a => {
                        if(_scrollState == ScrollState.None){
                            _scrollRect.verticalNormalizedPosition = 1;
                        }
                    })
                    .AddTo(this);

                // DistinctUntilChanged lets the switch run once per state change, so EndDrag is
                // checked on the frame it first appears, and the state returns to Wait only if the
                // scroll has already stopped.
                _scrollRect.gameObject.UpdateAsObservable ()
                    .Select (_ => _scrollState)
                    .DistinctUntilChanged ()
                    .Subscribe (a => {
                        switch (a) {
                        case ScrollState.BeginDrag:
                            break;
                        case ScrollState.EndDrag:
                            if (_scrollRect.velocity.Equals (Vector2.zero)) {
                                _scrollState = ScrollState.Wait;
                            }
                            break;
                        default:
                            break;
                        }
                    })
                    .AddTo (this);
            }
        }

        protected void SetScrollContents<TC>(TC child, Transform parent = null) where TC : ContentChildren<TC>
        {
            // Every child registers on the same event, so each child's OnClicked hears every
            // scroll click and filters by object.
            _onScrollClick.AddListener(child.OnClicked);
            if (parent != null)
                child.SetParent(parent);
            else
                child.SetParent(_rectContentsParent);
        }
    }
}
