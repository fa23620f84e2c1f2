/*
 * The tutorial's help pages, paged with prev and next; ForceShowAsObservable shows them from the
 * first page and completes once the panel has closed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using JALRERA.Manager;
using JALRERA.Utility;

namespace JALRERA.UI
{
    /// <summary>
    /// Shows the tutorial help as numbered pages stepped with prev and next buttons; the page
    /// property drives the page image, the "n / 3" label and which buttons can be pressed.
    /// </summary>
    public class TutorialHelpPanel : TweenBaseObject<TutorialHelpPanel>
    {
        [SerializeField] RawImage _imgPage;
        [SerializeField] Text _txtPage;
        [SerializeField] Button _btnPrev;
        [SerializeField] Button _btnNext;

        const int PageCount = 3;

        /// <summary>
        /// Pages count from 1 to PageCount, and a newly created panel opens on page 1.
        /// </summary>
        readonly IntReactiveProperty _page = new IntReactiveProperty(1);

        public static IObservable<Unit> ForceShowAsObservable()
        {
            return ShowContentsAsObservable().AsUnitObservable();
        }

        protected override void Start()
        {
            base.Start();
            _btnPrev.OnClickAsObservable().Subscribe(_ => { SoundManager.PlaySE("Select"); _page.Value--; });
            _btnNext.OnClickAsObservable().Subscribe(_ => { SoundManager.PlaySE("Select"); _page.Value++; });
            // The subscription runs at once with the current value, so page 1 is drawn in Start.
            // Each button is disabled at its end, which keeps the page within 1 to 3.
            _page.Subscribe(page =>
            {
                _imgPage.LoadingTexture("sprites/tutorial/help", page.ID());
                _txtPage.text = string.Format("{0} / {1}", page, PageCount);
                _btnPrev.interactable = 1 < page;
                _btnNext.interactable = page < PageCount;
            });
        }
    }
}
