/*
 * Cast list screen. Each non-null list pushed into CastsRowList clears the container and adds one
 * CastListRow per cast. Start seeds the list with Casts.Rows(), and CastDetail re-notifies it
 * after a cast change to redraw it.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Network;
using JALRERA.Manager;
using JALRERA.UI;
using JALRERA.Utility;

namespace JALRERA.Hostesses
{
    public class CastList : BaseListContents<CastList>
    {
        public ReactiveProperty<System.Collections.Generic.List<CastsRow>> CastsRowList = 
            new ReactiveProperty<System.Collections.Generic.List<CastsRow>>();

        protected override void Start()
        {
            base.Start();
            AnalyticsManager.ContentScreen("キャスト一覧", "CastList");

            CastsRowList
                .Where(list => null != list)
                .Subscribe(list => {
                    _rectContentsParent.RemoveChildrens();
                    list
                        .ToObservable()
                        .SelectMany(CastListRow.CreateAsObservable)
                        .Subscribe(castRow => castRow.SetParent(_rectContentsParent));
                });

            // The seed is set after subscribing, so the first build goes through the same
            // subscription as later refreshes.
            CastsRowList.SetValueAndForceNotify(Casts.Rows());
        }
    }
}
